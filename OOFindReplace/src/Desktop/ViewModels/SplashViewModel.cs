using CommunityToolkit.Mvvm.ComponentModel;

namespace OOFindReplace.Desktop.ViewModels;

/// <summary>
/// What the splash page shows while the application starts: the spinner and the current step.
/// </summary>
public partial class SplashViewModel : ObservableObject
{
    [ObservableProperty]
    private bool isLoading = true;

    [ObservableProperty]
    private string statusMessage = string.Empty;

    [ObservableProperty]
    private string detailMessage = string.Empty;

    public void UpdateStatus(string status, string detail)
    {
        StatusMessage = status;
        DetailMessage = detail;
    }
}

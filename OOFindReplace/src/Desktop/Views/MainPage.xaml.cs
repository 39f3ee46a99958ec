using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

/// <summary>
/// The main page: the five steps of the main help page, bound to the singleton MainViewModel. The
/// header buttons open Support, the licence page and help modally, and the Settings page.
/// </summary>
public partial class MainPage : ContentPage
{
    private readonly MainViewModel _viewModel;
    private LoadingPage? _loadingPage;
    private bool _backFromLoadingPage;

    public MainPage(MainViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    /// <summary>
    /// The other pages keep their parts of the state; coming back shows them (rows, image changes, options).
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Nothing else changed the state while the run's progress was shown.
        if (_backFromLoadingPage)
        {
            _backFromLoadingPage = false;
            return;
        }
        await _viewModel.LoadAsync();
    }

    /// <summary>
    /// LoadingPage covers the page while Execute runs.
    /// </summary>
    private async void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(MainViewModel.IsBusy))
            return;
        if (_viewModel.IsBusy && _loadingPage == null)
        {
            _loadingPage = new LoadingPage(_viewModel);
            await Navigation.PushModalAsync(_loadingPage);
        }
        else if (!_viewModel.IsBusy && _loadingPage != null)
        {
            _loadingPage = null;
            _backFromLoadingPage = true;
            await Navigation.PopModalAsync();
        }
    }

    private static IServiceProvider Services => Application.Current!.Handler!.MauiContext!.Services;

    private async void OnSupportClicked(object sender, EventArgs e) =>
        await Navigation.PushModalAsync(Services.GetRequiredService<SupportPage>());

    private async void OnLicenseClicked(object sender, EventArgs e) =>
        await Navigation.PushModalAsync(Services.GetRequiredService<ActivationPage>());

    // Modal, as the page's Back button expects: Shell refuses a TabbedPage as a shell item's content.
    private async void OnSettingsClicked(object sender, EventArgs e) =>
        await Navigation.PushModalAsync(Services.GetRequiredService<OptionsPage>());

    private async void OnHelpClicked(object sender, EventArgs e) =>
        await Navigation.PushModalAsync(new MainHelpPage());

    private async void OnOptionsClicked(object sender, EventArgs e) =>
        await Navigation.PushModalAsync(Services.GetRequiredService<AdditionalOptionsPage>());
}

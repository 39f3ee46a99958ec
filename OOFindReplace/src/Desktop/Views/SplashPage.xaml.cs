/*
 * Runs the startup splash: it shows a version string read from the assembly, runs two spinning
 * rings and a row of four cycling dots, then steps through loading saved app state and checking
 * license or trial status before making a new AppShell the main page. The animations start in
 * OnAppearing and stop in OnDisappearing, through a shared cancellation source and named animation
 * handles. The dot loop and UpdateProgress both write _currentDot and the dot fills, so the dots
 * show whichever ran last. Settings and license failures appear as warnings and do not block
 * navigation; any other failure shows an error status and navigates after three seconds.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Shapes;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.ViewModels;
using OOFindReplace.Services;
using Application = Microsoft.Maui.Controls.Application;
using TrialServerResponse = OOFindReplace.Services.TrialServerResponse;

namespace OOFindReplace.Desktop.Views;

public partial class SplashPage : ContentPage
{
    private readonly SplashViewModel _viewModel;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Created each time the page appears; cancelling it ends the dot loop.
    /// </summary>
    private CancellationTokenSource _animationCts;
    /// <summary>
    /// Four slots filled in OnAppearing, so they stay null until then; every loop over them checks
    /// for null.
    /// </summary>
    private readonly Ellipse[] _dots;
    /// <summary>
    /// Index of the highlighted dot in the cycling animation; UpdateProgress sets it to the step
    /// number, so the loop continues from that position.
    /// </summary>
    private int _currentDot;

    public SplashPage(SplashViewModel viewModel, IServiceProvider serviceProvider)
    {
        InitializeComponent();

        _viewModel = viewModel;
        _serviceProvider = serviceProvider;
        BindingContext = _viewModel;
        _dots = new Ellipse[4];

        // Set version label using assembly version
        SetVersionLabel();
    }

    /// <summary>
    /// Because the method is async void, the awaited initialization keeps running after the page
    /// has appeared; InitializeApplicationAsync handles its own exceptions.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Cache dot references after XAML is initialized
        _dots[0] = Dot1;
        _dots[1] = Dot2;
        _dots[2] = Dot3;
        _dots[3] = Dot4;

        _animationCts = new CancellationTokenSource();

        // Start animations
        StartSpinnerAnimation();
        // Not awaited, so the dot loop runs alongside initialization until the token is cancelled.
        StartDotAnimation(_animationCts.Token);

        // Initialize application
        await InitializeApplicationAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Cancelling ends the dot loop at its next delay; the spinners repeat until they are
        // aborted by the names they were committed under.
        _animationCts?.Cancel();
        this.AbortAnimation("OuterSpinner");
        this.AbortAnimation("InnerSpinner");
    }

    /// <summary>
    /// Prefers the informational version and cuts it at the first '+', so "2.1.0-beta+abc" becomes
    /// "Version 2.1.0-beta". When there is no '+' or it is at index 0, the whole string is kept.
    /// Any exception falls back to "Version 1.0".
    /// </summary>
    private void SetVersionLabel()
    {
        try
        {
            // Get version from assembly
            var assembly = Assembly.GetExecutingAssembly();
            var version = assembly.GetName().Version;

            // Format as Major.Minor.Build for compact display
            var versionText = version != null
                ? $"Version {version.Major}.{version.Minor}.{version.Build}"
                : "Version 1.0";

            // Also try to get informational version (includes prerelease tags)
            var infoVersion =
                assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (infoVersion != null && !string.IsNullOrEmpty(infoVersion.InformationalVersion))
            {
                // InformationalVersion may include git commit hash, extract just version part
                var infoVersionStr = infoVersion.InformationalVersion;
                var plusIndex = infoVersionStr.IndexOf('+');
                if (plusIndex > 0)
                {
                    infoVersionStr = infoVersionStr.Substring(0, plusIndex);
                }

                versionText = $"Version {infoVersionStr}";
            }

            VersionLabel.Text = versionText;
        }
        catch
        {
            VersionLabel.Text = "Version 1.0";
        }
    }

    /// <summary>
    /// Both rings update every 16 ms; the outer ring turns 0 to 360 degrees over 2000 ms and the
    /// inner ring turns 360 to 0 over 1500 ms, so they spin in opposite directions at different
    /// speeds.
    /// </summary>
    private void StartSpinnerAnimation()
    {
        // Outer ring - clockwise
        var outerAnimation = new Animation(v => SpinnerRingOuter.Rotation = v, 0, 360);
        // The repeat callback returns true, so each ring keeps spinning until OnDisappearing
        // aborts it; the names used here identify the animations on this page.
        outerAnimation.Commit(this, "OuterSpinner", 16, 2000,
            Easing.Linear, (v, c) => { }, () => true);

        // Inner ring - counter-clockwise
        var innerAnimation = new Animation(v => SpinnerRingInner.Rotation = v, 360, 0);
        innerAnimation.Commit(this, "InnerSpinner", 16, 1500,
            Easing.Linear, (v, c) => { }, () => true);
    }

    /// <summary>
    /// On each pass exactly one dot is active, the index wraps modulo four (3 goes to 0), and the
    /// loop waits 400 ms. A cancellation during the delay throws TaskCanceledException, which exits
    /// the loop.
    /// </summary>
    private async void StartDotAnimation(CancellationToken ct)
    {
        // Colors for active and inactive dots
        var activeColor = Color.FromArgb("#e94560");
        var inactiveColor = Color.FromArgb("#3a3a5a");

        while (!ct.IsCancellationRequested)
        {
            try
            {
                for (var i = 0; i < _dots.Length; i++)
                {
                    if (_dots[i] != null)
                    {
                        _dots[i].Fill = new SolidColorBrush(i == _currentDot ? activeColor : inactiveColor);
                    }
                }

                _currentDot = (_currentDot + 1) % _dots.Length;
                await Task.Delay(400, ct);
            }
            catch (TaskCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// The fixed delays add at least 1900 ms to the splash on top of the real loading work. The
    /// final "Ready!" status goes straight to the view model, so the dots are left as the last step
    /// set them.
    /// </summary>
    private async Task InitializeApplicationAsync()
    {
        try
        {
            // Step 0: Starting
            UpdateProgress(0, "Starting...", "Preparing application");
            await Task.Delay(300);

            // Step 1: Load Settings
            UpdateProgress(1, "Loading Settings...", "Reading application state from file");

            await LoadSettingsAsync();
            await Task.Delay(400);

            // Step 2: Check License
            UpdateProgress(2, "Checking License...", "Validating license status");

            await InitializeLicenseAsync();
            await Task.Delay(400);

            // Step 3: Almost Ready
            UpdateProgress(3, "Almost Ready...", "Preparing main interface");

            await Task.Delay(500);

            // Step 4: Ready
            _viewModel.UpdateStatus("Ready!", "Launching application...");
            await Task.Delay(300);

            // Navigate to main app on UI thread
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (Application.Current != null)
                {
                    Application.Current.MainPage = new AppShell();
                }
            });
        }
        catch (Exception ex)
        {
            // Only exceptions outside the two helpers reach this handler, because each helper
            // catches its own.
            _viewModel.UpdateStatus("Error", $"Failed to initialize: {ex.Message}");

            // Still navigate to main page after a short delay
            await Task.Delay(3000);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (Application.Current != null)
                {
                    Application.Current.MainPage = new AppShell();
                }
            });
        }
    }

    /// <summary>
    /// Fills dots 0 through step as active; for step 2, dots 0 to 2 are active and dot 3 is
    /// inactive. The fill is queued on the main thread without waiting, and the next pass of the
    /// dot loop replaces it with a single highlight.
    /// </summary>
    private void UpdateProgress(int step, string status, string detail)
    {
        _currentDot = step;
        _viewModel.UpdateStatus(status, detail);

        // Colors for active and inactive dots
        var activeColor = Color.FromArgb("#e94560");
        var inactiveColor = Color.FromArgb("#3a3a5a");

        // Update dots colors
        MainThread.BeginInvokeOnMainThread(() =>
        {
            for (var i = 0; i < _dots.Length; i++)
            {
                if (_dots[i] != null)
                {
                    _dots[i].Fill = new SolidColorBrush(i <= step ? activeColor : inactiveColor);
                }
            }
        });
    }

    /// <summary>
    /// If AppStateService is not registered, GetService returns null and the step is skipped
    /// without any message. On failure the warning stays on screen for 500 ms and startup
    /// continues.
    /// </summary>
    private async Task LoadSettingsAsync()
    {
        try
        {
            var appStateService = _serviceProvider.GetService<AppStateService>();
            if (appStateService != null)
            {
                _viewModel.UpdateStatus("Loading Settings...", "Reading saved preferences");

                await appStateService.LoadStateAsync();
            }
        }
        catch (Exception ex)
        {
            // Show warning but continue
            _viewModel.UpdateStatus("Loading Settings...", $"Warning: {ex.Message}");
            await Task.Delay(500);
        }
    }

    /// <summary>
    /// Checks in order: a valid license, then the server trial, then the local trial. When none of
    /// them gives a result, it reports that a trial is starting. Every outcome is reported only as
    /// a status message.
    /// </summary>
    private async Task InitializeLicenseAsync()
    {
        try
        {
            var licenseService = _serviceProvider.GetService<ILicenseClientService>();
            if (licenseService == null)
            {
                _viewModel.UpdateStatus("Checking License...", "License service unavailable");
                return;
            }

            _viewModel.UpdateStatus("Checking License...", "Validating license key");

            // First check if we have a valid license
            var isLicensed = await licenseService.IsLicenseValidAsync();
            if (isLicensed)
            {
                // Get license details
                var email = await licenseService.GetLicenseEmailAsync();
                await licenseService.GetLicenseExpirationDateAsync();

                if (!string.IsNullOrEmpty(email))
                {
                    _viewModel.UpdateStatus("License Valid", $"Licensed to: {email}");
                }
                else
                {
                    _viewModel.UpdateStatus("License Valid", "Professional license active");
                }

                return;
            }

            _viewModel.UpdateStatus("Checking License...", "Checking trial status");

            // No valid license - check server trial and local trial
            var serverResult = await licenseService.CheckTrialFromServerAsync();
            // The server result is used only when it succeeded and carries a date; otherwise the
            // locally stored trial date is checked.
            if (serverResult.Success && serverResult.ExpirationDate.HasValue)
            {
                // Whole days between dates: an expiry tomorrow gives 1 and trial mode, while an
                // expiry today gives 0 and "Trial Expired".
                var daysLeft = (serverResult.ExpirationDate.Value.Date - DateTime.Today).Days;
                if (daysLeft > 0)
                {
                    _viewModel.UpdateStatus("Trial Mode", $"{daysLeft} days remaining");
                }
                else
                {
                    _viewModel.UpdateStatus("Trial Expired", "Please activate a license");
                }
            }
            else
            {
                // Fallback to local trial check
                var localTrialExpiresAt = await licenseService.GetTrialExpirationDateAsync();
                if (localTrialExpiresAt.HasValue)
                {
                    var daysLeft = (localTrialExpiresAt.Value.Date - DateTime.Today).Days;
                    if (daysLeft > 0)
                    {
                        _viewModel.UpdateStatus("Trial Mode", $"{daysLeft} days remaining");
                    }
                    else
                    {
                        _viewModel.UpdateStatus("Trial Expired", "Please activate a license");
                    }
                }
                else
                {
                    _viewModel.UpdateStatus("Trial Mode", "Starting trial period");
                }
            }
        }
        catch (Exception ex)
        {
            // A license failure is shown as a warning and the caller continues the startup
            // sequence.
            _viewModel.UpdateStatus("Checking License...", $"Warning: {ex.Message}");
        }
    }
}

/*
 * Lets the user activate a license with a key and email, view its details, copy the machine's
 * hardware ID, and deactivate it. The constructor wires the buttons and starts InitializePage,
 * which asks the license service whether the stored license is valid and then shows either the
 * activation form or the license info panel. Activation and deactivation both go through the
 * service, set the shared ActivationState.IsActivated flag, and close this modal page when they
 * succeed. Failures are shown in StatusLabel through ShowError. ShowLicenseInfo fills the info
 * panel from the service, and if that throws it falls back to JSON stored in Preferences under
 * "LicenseData".
 */
using System;
using OOFindReplace.Services;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using OOFindReplace;

namespace OOFindReplace.Desktop.Views
{
    public partial class ActivationPage : ContentPage
    {
        /// <summary>
        /// Injected through the constructor; every hardware ID, validity, activation, detail and
        /// deactivation call on this page goes through it.
        /// </summary>
        private readonly ILicenseClientService _licenseService;
        /// <summary>
        /// Captured once from Clipboard.Default so the copy handler writes through this field.
        /// </summary>
        private readonly Microsoft.Maui.ApplicationModel.DataTransfer.IClipboard _clipboard;
        
        public ActivationPage(ILicenseClientService licenseService)
        {
            InitializeComponent();
            _licenseService = licenseService;
            _clipboard = Clipboard.Default;
            
            // Set up event handlers
            ActivateButton.Clicked += OnActivateClicked;
            // Cancel and Close share one handler, so both simply pop the modal without changing
            // any license state.
            CancelButton.Clicked += OnCancelClicked;
            CloseButton.Clicked += OnCancelClicked;
            CopyHardwareIdButton.Clicked += OnCopyHardwareIdClicked;
            DeactivateButton.Clicked += OnDeactivateClicked;
            
            // Initialize page
            InitializePage();
        }
        
        /// <summary>
        /// Runs as async void from the constructor, so the constructor returns before the validity
        /// check completes and the loading panel stays visible until then. GetHardwareId is called
        /// outside the try, so an exception from it is not handled by the catch below.
        /// </summary>
        private async void InitializePage()
        {
            var hardwareId = _licenseService.GetHardwareId();
            HardwareIdLabel.Text = $"Hardware ID: {hardwareId}";
            
            // Check if we have a valid license
            try
            {
                var isValid = await _licenseService.IsLicenseValidAsync();
                // The shared flag is set before any UI changes, so other code sees the result even
                // if a later step throws. It is false whenever the license is not valid.
                ActivationState.IsActivated = isValid;
                
                // Hide initial loading panel
                InitialLoadingPanel.IsVisible = false;
                InitialLoadingIndicator.IsRunning = false;
                
                // On the valid path, LicenseInfoBorder is made visible and the email entry is
                // locked even if ShowLicenseInfo could not load details and showed an error.
                if (isValid)
                {
                    // License is valid, show license info directly
                    await ShowLicenseInfo();
                    
                    // Get the email from the license
                    var savedEmail = await _licenseService.GetLicenseEmailAsync();
                    EmailEntry.Text = savedEmail;
                    EmailEntry.IsEnabled = false;
                    
                    // Hide the activation form
                    ActivationFormBorder.IsVisible = false;
                    
                    // Display hardware ID in license info section
                    HardwareIdLabelInfo.Text = $"Hardware ID: {hardwareId}";
                    
                    // Show the license info border
                    LicenseInfoBorder.IsVisible = true;
                }
                else
                {
                    // No valid license, show activation form
                    ActivationFormBorder.IsVisible = true;
                }
            }
            catch (Exception)
            {
                // Hide initial loading panel in case of error
                InitialLoadingPanel.IsVisible = false;
                // Any failure in the check is shown as an unlicensed state, but
                // ActivationState.IsActivated keeps whatever value it had before.
                InitialLoadingIndicator.IsRunning = false;
                
                // Show activation form on error
                ActivationFormBorder.IsVisible = true;
            }
        }
        
        private async void OnActivateClicked(object? sender, EventArgs e)
        {
            // Validate inputs
            if (string.IsNullOrWhiteSpace(KeyEntry.Text) || 
                string.IsNullOrWhiteSpace(EmailEntry.Text) ||
                string.IsNullOrWhiteSpace(ConfirmEmailEntry.Text))
            {
                ShowError("Please enter both activation key and email addresses.");
                return;
            }
            
            // Validate email format
            if (!IsValidEmail(EmailEntry.Text))
            {
                ShowError("Please enter a valid email address.");
                return;
            }
            
            // Check if emails match
            if (EmailEntry.Text != ConfirmEmailEntry.Text)
            {
                ShowError("Email addresses do not match. Please check and try again.");
                return;
            }
            
            // Show loading indicator
            LoadingIndicator.IsVisible = true;
            // The previous error is hidden and the button disabled so a second activation cannot
            // start while this request is pending.
            LoadingIndicator.IsRunning = true;
            StatusLabel.IsVisible = false;
            ActivateButton.IsEnabled = false;
            
            try
            {
                // Activate license
                var activationResult = await _licenseService.ActivateLicenseAsync(KeyEntry.Text, EmailEntry.Text);
                
                // The service returns a result object rather than throwing on a rejected key. Only
                // thrown exceptions reach the catch below.
                if (activationResult.IsSuccess)
                {
                    // Activation successful - set the flag
                    ActivationState.IsActivated = true;
                    
                    // Show license information
                    await ShowLicenseInfo();
                    // The info panel is filled just before the modal closes, so it is visible only
                    // briefly on success.
                    await this.Navigation.PopModalAsync();
                }
                else
                {
                    // Activation failed - show specific error
                    string errorMessage = !string.IsNullOrEmpty(activationResult.ErrorMessage) 
                        ? activationResult.ErrorMessage 
                        : "Activation failed. Please check your activation key and try again.";
                        
                    // The service's own message takes priority. The generic text is used only when
                    // that message is null or empty.
                    ShowError(errorMessage);
                }
            }
            catch (Exception ex)
            {
                ShowError($"An error occurred: {ex.Message}");
            }
            finally
            {
                // Hide loading indicator
                LoadingIndicator.IsVisible = false;
                LoadingIndicator.IsRunning = false;
                // Runs after both success and failure, so the button is re-enabled even though the
                // page may already have been popped.
                ActivateButton.IsEnabled = true;
            }
        }
        
        private async void OnCancelClicked(object? sender, EventArgs e)
        {
            // Close the modal page
            await this.Navigation.PopModalAsync();
        }
        
        /// <summary>
        /// The ID is read again from the service rather than from the label text, so the copied
        /// value does not depend on the label's prefix.
        /// </summary>
        private async void OnCopyHardwareIdClicked(object? sender, EventArgs e)
        {
            var hardwareId = _licenseService.GetHardwareId();
            await _clipboard.SetTextAsync(hardwareId);
            await DisplayAlert("Success", "Hardware ID copied to clipboard.", "OK");
        }
        
        private async void OnDeactivateClicked(object? sender, EventArgs e)
        {
            // Details are fetched before asking for confirmation so they can be shown in the
            // prompt. When null, a shorter generic prompt is used instead.
            var details = await _licenseService.GetLicenseDetailsAsync();
            string message;
            
            if (details != null)
            {
                // The expiration date is written as year-month-day, for example 2030-01-15.
                message = $"Are you sure you want to deactivate your license?\n\n" +
                         $"License Key: {details.MaskedActivationKey}\n" +
                         $"Email: {details.Email}\n" +
                         $"Hardware ID: {details.TruncatedHardwareId}\n" +
                         $"Expires: {details.ExpirationDate:yyyy-MM-dd}\n\n" +
                         $"This will deactivate the license on the server and revert the application to trial mode.";
            }
            else
            {
                message = "Are you sure you want to deactivate your license? This will revert the application to trial mode.";
            }
            
            // DisplayAlert returns true only when the accept button ("Yes, Deactivate") is chosen.
            // Cancel leaves everything unchanged.
            bool answer = await DisplayAlert("Deactivate License", message, "Yes, Deactivate", "Cancel");
            
            if (answer)
            {
                // Show loading indicator and status
                LoadingIndicator.IsVisible = true;
                LoadingIndicator.IsRunning = true;
                DeactivateButton.IsEnabled = false;
                
                StatusLabel.Text = "Deactivating license on server...";
                // Yellow marks a status that is in progress, while ShowError uses red for
                // failures.
                StatusLabel.TextColor = Colors.Yellow;
                StatusLabel.IsVisible = true;
                
                try
                {
                    // Call the deactivate method in the license service
                    bool result = await _licenseService.DeactivateLicenseAsync();
                    
                    // A false result means the server rejected the request. The flag stays set and
                    // the page stays open so the user can retry.
                    if (result)
                    {
                        // Deactivation was successful on the server
                        ActivationState.IsActivated = false;
                        await DisplayAlert("Success", "License has been deactivated successfully.", "OK");
                        await this.Navigation.PopModalAsync();
                    }
                    else
                    {
                        // Deactivation failed on the server
                        ShowError("Deactivation failed. The server may have rejected the request. Please try again or contact support.");
                    }
                }
                catch (Exception ex)
                {
                    ShowError($"An error occurred: {ex.Message}");
                }
                finally
                {
                    // Hide loading indicator
                    LoadingIndicator.IsVisible = false;
                    LoadingIndicator.IsRunning = false;
                    DeactivateButton.IsEnabled = true;
                }
            }
        }
        
        /// <summary>
        /// Two paths fill the panel. The service is used first, and the Preferences JSON is read
        /// only if a service call throws. Both paths lock the activation inputs and leave only
        /// Deactivate enabled.
        /// </summary>
        private async Task ShowLicenseInfo()
        {
            try
            {
                // Get license information
                var expirationDate = await _licenseService.GetLicenseExpirationDateAsync();
                var email = await _licenseService.GetLicenseEmailAsync();
                
                // Check if we got valid license data
                if (expirationDate.HasValue && !string.IsNullOrEmpty(email))
                {
                    // Show license info section
                    LicenseInfoBorder.IsVisible = true;
                    
                    // Set license details
                    LicenseEmailLabel.Text = $"Email: {email}";
                    // "MMMM dd, yyyy" gives the full month name, a two-digit day and a four-digit
                    // year, formatted with the current culture.
                    LicenseExpirationLabel.Text = $"Expiration Date: {expirationDate.Value.ToString("MMMM dd, yyyy")}";
                    
                    // Disable form fields
                    KeyEntry.IsEnabled = false;
                    EmailEntry.IsEnabled = false;
                    ActivateButton.IsEnabled = false;
                    CopyHardwareIdButton.IsEnabled = false;
                    
                    // Ensure deactivate button is enabled
                    DeactivateButton.IsEnabled = true;
                }
                else
                {
                    // Reached when the service returns no expiration date or an empty email. The
                    // Preferences fallback is not tried in this case.
                    ShowError("Unable to retrieve license information. Please try activating again.");
                }
            }
            catch (Exception)
            {
                // Try another approach to get license info
                try
                {
                    // Try to get data directly from MAUI preferences
                    var preferences = await GetLicenseDataFromPreferences();
                    
                    // Null covers a missing key, empty stored text, or JSON that cannot be parsed.
                    if (preferences != null)
                    {
                        LicenseInfoBorder.IsVisible = true;
                        LicenseEmailLabel.Text = $"Email: {preferences.Email}";
                        LicenseExpirationLabel.Text = $"Expiration Date: {preferences.ExpirationDate.ToString("MMMM dd, yyyy")}";
                        
                        // Disable form fields
                        KeyEntry.IsEnabled = false;
                        EmailEntry.IsEnabled = false;
                        ActivateButton.IsEnabled = false;
                        CopyHardwareIdButton.IsEnabled = false;
                        
                        // Ensure deactivate button is enabled
                        DeactivateButton.IsEnabled = true;
                    }
                    else
                    {
                        // Only show error if both methods fail
                        ShowError("Unable to retrieve license information. Please try activating again.");
                    }
                }
                catch 
                {
                    // Reached if the fallback path itself throws while filling the labels.
                    ShowError("Unable to retrieve license information. Please try activating again.");
                }
            }
        }
        
        // Helper method to get license data directly from preferences as a fallback
        private async Task<LicenseData?> GetLicenseDataFromPreferences()
        {
            // Marked async but never awaits, so it completes synchronously. Every failure is
            // turned into null so the caller can show a single error message.
            try
            {
                // Must match the key under which the license data is stored in Preferences. An
                // empty default means "not stored".
                var storageKey = "LicenseData";
                var jsonData = Preferences.Default.Get(storageKey, string.Empty);
                
                if (string.IsNullOrEmpty(jsonData))
                    return null;
                    
                // Uses default serializer options, so JSON property names must match the
                // LicenseData property names exactly, including case. A JSON literal null also
                // yields null.
                var licenseData = JsonSerializer.Deserialize<LicenseData>(jsonData);
                return licenseData;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Shared by all error paths. It only overwrites StatusLabel, so a newer message replaces
        /// an older one and nothing hides it automatically.
        /// </summary>
        private void ShowError(string message)
        {
            StatusLabel.Text = message;
            StatusLabel.TextColor = Colors.Red;
            StatusLabel.IsVisible = true;
        }
        
        // Email validation helper method
        private bool IsValidEmail(string email)
        {
            // Guards the regex against null, and treats whitespace-only input as invalid without
            // running the pattern.
            if (string.IsNullOrWhiteSpace(email))
                return false;
                
            try
            {
                // Use a regex pattern to validate email
                var regex = new System.Text.RegularExpressions.Regex(
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$", 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                return regex.IsMatch(email);
            }
            catch
            {
                // Any exception from constructing or running the regex counts as an invalid
                // address.
                return false;
            }
        }
        
        // Class definition for license data structure
        private class LicenseData
        {
            /// <summary>
            /// The string defaults are empty so that fields missing from the stored JSON become ""
            /// rather than null. Missing DateTime fields become DateTime.MinValue.
            /// </summary>
            public string ActivationKey { get; set; } = string.Empty;
            public string Email { get; set; } = string.Empty;
            public string HardwareId { get; set; } = string.Empty;
            public DateTime ActivationDate { get; set; }
            public DateTime ExpirationDate { get; set; }
        }
    }
}

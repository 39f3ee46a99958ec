/*
 * Saves the settings when the page disappears, then detaches its messaging handlers and a key
 * handler, and shows the license status in an alert when a button is clicked. The status text
 * combines the activation flag with the email and expiry date read from a license service that is
 * resolved at click time.
 */
using System;
using OOFindReplace.Services;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using OOFindReplace.Desktop.Models;
using Microsoft.Maui.Storage;

namespace OOFindReplace.Desktop.Views
{
    public partial class OptionsPage : TabbedPage
    {
        /// <summary>
        /// async void so the save can be awaited from a lifecycle override; an exception from
        /// SaveAsync is not caught here and escapes to the dispatcher, after the cleanup.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The finally block runs the unsubscriptions even when saving throws, so the hidden
            // page stops receiving messaging events.
            try
            {
                await _settingsService.SaveAsync(Settings);
            }
            finally
            {
                _messagingService.MessageAdded -= OnMessageAdded;
                _messagingService.MessagesCleared -= OnMessagesCleared;
                CleanupSecretDebugKeyHandler();
            }
        }

        private async void OnCheckLicenseStatusClicked(object? sender, EventArgs e)
        {
            try
            {
                var mauiContext = Microsoft.Maui.Controls.Application.Current?.Handler?.MauiContext;
                // The service is resolved from the app's container on each click; with no current
                // handler or no registered service, nothing is shown.
                var licenseService = mauiContext?.Services.GetService<ILicenseClientService>();

                if (licenseService != null)
                {
                    var isActivated = ActivationState.IsActivated;
                    var email = await licenseService.GetLicenseEmailAsync();
                    var expirationDate = await licenseService.GetLicenseExpirationDateAsync();

                    string statusMessage;
                    // The status is active only when the flag is set and an email came back; an
                    // activated state with an empty email still shows the trial text.
                    if (isActivated && !string.IsNullOrEmpty(email))
                    {
                        // A null expiration date is shown as "Never".
                        statusMessage = $"Status: Active\n" +
                                      $"Registered to: {email}\n" +
                                      $"Expires: {expirationDate?.ToString("MMMM dd, yyyy") ?? "Never"}";
                    }
                    else
                    {
                        statusMessage = "Status: Trial Mode\n\n" +
                                      "Purchase a license to unlock all features and remove limitations.";
                    }

                    await DisplayAlert("License Information", statusMessage, "OK");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or the first alert becomes an error alert instead
                // of escaping the async void handler.
                await DisplayAlert("Error", $"Could not retrieve license info: {ex.Message}", "OK");
            }
        }
    }
}

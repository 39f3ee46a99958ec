/*
 * Collects an email address and a message, checks them locally, and sends them as a support
 * request through the injected license service. The constructor wires the two buttons and starts a
 * background lookup that pre-fills the email from the license. Submit validates the form, shows a
 * spinner, sends the request and reports the result in one shared status label. The page closes
 * itself with PopModalAsync, so it must be shown modally.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using OOFindReplace.Services;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace OOFindReplace.Desktop.Views;

public partial class SupportPage : ContentPage
{
    private readonly ILicenseClientService _licenseService;

    /// <summary>
    /// InitializePage is started but not awaited, so the constructor returns before the email
    /// lookup finishes and the field may fill in shortly after the page appears.
    /// </summary>
    public SupportPage(ILicenseClientService licenseService)
    {
        InitializeComponent();
        _licenseService = licenseService;
        
        SubmitButton.Clicked += OnSubmitClicked;
        CloseButton.Clicked += OnCloseClicked;
        
        // Auto-fill email if available
        InitializePage();
    }

    private async void InitializePage()
    {
        try
        {
            // A null or empty result leaves the field untouched, so an address the user already
            // typed is kept.
            var licenseEmail = await _licenseService.GetLicenseEmailAsync();
            if (!string.IsNullOrEmpty(licenseEmail))
            {
                EmailEntry.Text = licenseEmail;
            }
        }
        catch (Exception)
        {
            // Silently fail - user can enter email manually
        }
    }

    private async void OnSubmitClicked(object? sender, EventArgs e)
    {
        // Validate required fields
        if (string.IsNullOrWhiteSpace(EmailEntry.Text))
        {
            ShowError("Please enter your email address.");
            return;
        }

        // The address is trimmed before the format check, so surrounding spaces do not cause a
        // rejection, and the same trimmed value is what gets sent.
        if (!IsValidEmail(EmailEntry.Text.Trim()))
        {
            ShowError("Please enter a valid email address.");
            return;
        }

        if (string.IsNullOrWhiteSpace(MessageEditor.Text))
        {
            ShowError("Please describe your issue or question.");
            return;
        }

        // Show loading
        LoadingIndicator.IsVisible = true;
        LoadingIndicator.IsRunning = true;
        StatusLabel.IsVisible = false;
        SubmitButton.IsEnabled = false;

        try
        {
            // Use a default subject
            string subject = "Support Request";

            // A false result and a thrown exception lead to different error messages, and in both
            // cases the finally block restores the spinner and button.
            bool success = await _licenseService.SendSupportTicketAsync(
                EmailEntry.Text.Trim(),
                subject,
                MessageEditor.Text.Trim());

            if (success)
            {
                ShowSuccess("Your support request has been submitted successfully. We will respond to your email shortly.");
                
                // Clear the form
                MessageEditor.Text = string.Empty;
                
                // Close the page after a short delay
                await Task.Delay(2000);
                // On success the finally block re-enables SubmitButton only after this pop
                // completes, so the button stays disabled during the two-second delay and a second
                // request cannot be sent. Close may already have dismissed the page meanwhile.
                if (Navigation.ModalStack.LastOrDefault() == this)
                    await Navigation.PopModalAsync();
            }
            else
            {
                ShowError("Failed to send support request. Please try again or contact us directly using the information above.");
            }
        }
        catch (Exception ex)
        {
            // The exception's own message is shown to the user verbatim inside the text.
            ShowError($"An error occurred: {ex.Message}. Please try again or contact us directly.");
        }
        finally
        {
            LoadingIndicator.IsVisible = false;
            LoadingIndicator.IsRunning = false;
            SubmitButton.IsEnabled = true;
        }
    }

    private async void OnCloseClicked(object? sender, EventArgs e)
    {
        // This pops whatever modal is on top without checking that it is this page.
        await Navigation.PopModalAsync();
    }

    private void ShowError(string message)
    {
        // ShowError and ShowSuccess both write to this one label, so whichever runs last decides
        // the text and colour.
        StatusLabel.Text = message;
        StatusLabel.TextColor = Colors.Red;
        StatusLabel.IsVisible = true;
    }

    private void ShowSuccess(string message)
    {
        StatusLabel.Text = message;
        StatusLabel.TextColor = Colors.LightGreen;
        StatusLabel.IsVisible = true;
    }

    private bool IsValidEmail(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return false;

        try
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);
        }
        catch
        {
            // Any exception during matching is treated as an invalid address.
            return false;
        }
    }
}

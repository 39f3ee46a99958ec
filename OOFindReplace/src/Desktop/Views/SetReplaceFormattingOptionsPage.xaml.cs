/*
 * A page for replace-formatting options that binds to its view model, fills the style picker with
 * that model's common style names when shown, preselects the edited parameter's style, and opens a
 * help page modally.
 */
using System;
using OOFindReplace.Desktop.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;

namespace OOFindReplace.Desktop.Views;

public partial class SetReplaceFormattingOptionsPage : ContentPage
{
    /// <summary>
    /// Stays null when the parameterless constructor is used, and then OnAppearing leaves the
    /// picker untouched.
    /// </summary>
    private readonly SetReplaceFormattingOptionsViewModel? _viewModel;
    // Built and assigned by InitializeComponent in SetReplaceFormattingOptionsPage.View.cs.
    private Picker StylePicker;

    public SetReplaceFormattingOptionsPage()
    {
        InitializeComponent();
    }

    public SetReplaceFormattingOptionsPage(SetReplaceFormattingOptionsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (_viewModel?.ParameterToEdit != null && StylePicker != null)
            {
                // The items are set before the selection so that the selected name can be matched
                // against the list.
                StylePicker.ItemsSource = _viewModel.CommonStyleNames;
                StylePicker.SelectedItem = _viewModel.ParameterToEdit.ActualReplaceStyleName;
            }
        });
    }

    private async void OnHelpClicked(object sender, EventArgs e)
    {
        // The handler is async void, so an exception escaping it would have no caller to catch it.
        try
        {
            var helpPage = new SetReplaceFormattingHelpPage();
            await Navigation.PushModalAsync(helpPage);
        }
        catch (Exception)
        {
            // Silently handle errors
        }
    }
}

/*
 * Help page loaded from its XAML markup; its close button pops the topmost modal page.
 */
using System;
using Microsoft.Maui.Controls;

namespace OOFindReplace.Desktop.Views;

public partial class ParameterEntryHelpPage : ContentPage
{
    public ParameterEntryHelpPage()
    {
        InitializeComponent();
    }

    private async void OnCloseClicked(object sender, EventArgs e)
    {
        // Pops the top modal page, so this page must have been opened with PushModalAsync.
        await Navigation.PopModalAsync();
    }
}

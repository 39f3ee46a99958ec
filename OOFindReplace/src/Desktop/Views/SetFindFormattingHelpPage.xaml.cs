/*
 * Help page shown modally, whose close button pops it off the modal navigation stack.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace OOFindReplace.Desktop.Views;

public partial class SetFindFormattingHelpPage : ContentPage
{
    public SetFindFormattingHelpPage()
    {
        InitializeComponent();
    }

    private async void OnCloseClicked(object sender, EventArgs e)
    {
        // Closes this page only when it is the topmost modal page.
        await Navigation.PopModalAsync();
    }
}

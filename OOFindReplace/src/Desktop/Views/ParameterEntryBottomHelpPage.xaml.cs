/*
 * A help page that closes itself by popping the topmost modal page when its close handler runs.
 */
using System;
using Microsoft.Maui.Controls;

namespace OOFindReplace.Desktop.Views;

public partial class ParameterEntryBottomHelpPage : ContentPage
{
    public ParameterEntryBottomHelpPage()
    {
        InitializeComponent();
    }

    private async void OnCloseClicked(object sender, EventArgs e)
    {
        // This only dismisses this page if it was pushed modally and is still on top.
        await Navigation.PopModalAsync();
    }
}

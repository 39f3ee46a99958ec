using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using OOFindReplace.Desktop.Messages;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

/// <summary>
/// The text substitutions, one row per FindReplaceParameter; the view model loads and saves them.
/// </summary>
public partial class ParameterEntryPage : ContentPage
{
    private readonly ParameterEntryViewModel _viewModel;

    public ParameterEntryPage(ParameterEntryViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
        WeakReferenceMessenger.Default.Register<ParameterEntryPage, FocusInvalidRegexFieldMessage>(this,
            (page, m) => page.FindRowEntry(m.Value.Parameter, m.Value.Field)?.Focus());
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadAsync();
    }

    /// <summary>The find or replace entry of a row on this page, or null for a row of another page.</summary>
    private Entry? FindRowEntry(FindReplaceParameter parameter, FocusTargetField field) =>
        RowsLayout.Children.OfType<Element>().FirstOrDefault(row => row.BindingContext == parameter)
            ?.FindByName<Entry>(field == FocusTargetField.Find ? "FindEntry" : "ReplaceEntry");

    private async void OnHelpClicked(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new ParameterEntryHelpPage());
    }

    private async void OnBottomHelpClicked(object sender, EventArgs e)
    {
        await Navigation.PushModalAsync(new ParameterEntryBottomHelpPage());
    }
}

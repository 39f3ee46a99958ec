/*
 * Backs a modal color picker where the chosen color is kept in sync with three decimal text fields
 * for red, green and blue. A color change rewrites the fields, and a field edit re-parses all
 * three into a color. Two guard flags stop each direction from triggering the other. Callers
 * should run Prepare before showing the picker so the initial color, reply token and color kind
 * are set. Accepting sends a messenger message chosen by the color kind and closes the modal,
 * while cancelling only closes it.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using OOFindReplace.Desktop.Messages;

namespace OOFindReplace.Desktop.ViewModels;

public partial class ColorPickerViewModel : ObservableObject
{
    /// <summary>
    /// Sent back inside the selection message so the receiver can tell which requester asked; when
    /// null, accepting closes the modal without sending anything.
    /// </summary>
    public object? SenderToken { get; set; }

    /// <summary>
    /// Falls back to black text when SelectedColor is null.
    /// </summary>
    public string SelectedColorHex => SelectedColor?.ToHex() ?? "#000000";
    public ObservableCollection<Color> StandardColors { get; }
    public Color InitialColor { get; set; } = Colors.Black;
    /// <summary>
    /// Only the exact value "Highlight" sends a HighlightColorSelectedMessage; any other value
    /// sends a ColorSelectedMessage.
    /// </summary>
    private string _colorType = "Font";
    /// <summary>
    /// True while OnSelectedColorChanged writes the text fields, so UpdateColorFromText ignores
    /// those writes.
    /// </summary>
    private bool _isUpdatingFromColor;
    /// <summary>
    /// True while UpdateColorFromText sets SelectedColor, so OnSelectedColorChanged does not
    /// rewrite the fields the user is typing in.
    /// </summary>
    private bool _isUpdatingFromText;

    /// <summary>
    /// Each change also refreshes the hex string and re-evaluates whether AcceptColorCommand can
    /// run.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedColorHex))]
    [NotifyCanExecuteChangedFor(nameof(AcceptColorCommand))]
    private Color _selectedColor = Colors.Black;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedColor))]
    private string _rText = "0";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedColor))]
    private string _gText = "0";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedColor))]
    private string _bText = "0";

    public ColorPickerViewModel()
    {
        // The palette is built once per instance and is not changed afterwards.
        StandardColors = new ObservableCollection<Color>(GetDefaultColors());
    }

    /// <summary>
    /// Setting SelectedColor here also fills the text fields through OnSelectedColorChanged, so
    /// pure red shows as "255", "0", "0".
    /// </summary>
    public void Prepare(Color initialColor, object? senderToken, string colorType)
    {
        InitialColor = initialColor;
        SelectedColor = initialColor;
        SenderToken = senderToken;
        _colorType = colorType;
    }

    partial void OnSelectedColorChanged(Color value)
    {
        if (_isUpdatingFromText)
            return;

        _isUpdatingFromColor = true;
        // Channels are fractions from 0 to 1, and the cast truncates rather than rounds, so 0.5
        // gives 127 (from 127.5).
        RText = ((int)(value.Red * 255)).ToString();
        GText = ((int)(value.Green * 255)).ToString();
        BText = ((int)(value.Blue * 255)).ToString();
        _isUpdatingFromColor = false;
    }

    partial void OnRTextChanged(string value) => UpdateColorFromText();
    partial void OnGTextChanged(string value) => UpdateColorFromText();
    partial void OnBTextChanged(string value) => UpdateColorFromText();

    private void UpdateColorFromText()
    {
        if (_isUpdatingFromColor) return;

        // byte.TryParse accepts only 0 to 255, so "256", "-1", "" or "abc" in any field leaves
        // SelectedColor unchanged. With NumberStyles.Integer, surrounding spaces and a leading "+"
        // still parse.
        if (byte.TryParse(RText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) &&
            byte.TryParse(GText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var g) &&
            byte.TryParse(BText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var b) &&
            r <= 255 && g <= 255 && b <= 255)
        {
            // While this flag is set, a typed "007" stays as entered instead of being rewritten to
            // "7".
            _isUpdatingFromText = true;
            SelectedColor = Color.FromRgb(r, g, b);
            AcceptColorCommand.NotifyCanExecuteChanged();
            _isUpdatingFromText = false;
        }
        else
        {
            // The color stays as it was, but the accept button is re-checked so it disables while
            // a field is invalid.
            AcceptColorCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand]
    private void SelectStandardColor(Color color)
    {
        // Guards against a null command parameter from the palette binding.
        if (color != null)
        {
            SelectedColor = color;
        }
    }

    /// <summary>
    /// Uses the same parsing as UpdateColorFromText, so Accept is enabled only when all three
    /// fields would produce a color.
    /// </summary>
    private bool CanAcceptColor()
    {
        return byte.TryParse(RText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) && r <= 255 &&
               byte.TryParse(GText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var g) && g <= 255 &&
               byte.TryParse(BText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var b) && b <= 255;
    }

    /// <summary>
    /// The current SelectedColor is sent even if it was set by a palette click rather than by the
    /// text fields.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAcceptColor))]
    private async Task AcceptColor()
    {
        if (SenderToken != null)
        {
            if (_colorType == "Highlight")
            {
                WeakReferenceMessenger.Default.Send(new HighlightColorSelectedMessage(SenderToken, SelectedColor));
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new ColorSelectedMessage(SenderToken, SelectedColor));
            }
        }
        // Runs whether or not a message was sent, so every accept closes the modal.
        await Shell.Current.Navigation.PopModalAsync();
    }

    [RelayCommand]
    private async Task Cancel()
    {
        // Closes without sending a message, so the requester keeps its previous color.
        await Shell.Current.Navigation.PopModalAsync();
    }

    /// <summary>
    /// Returns 100 colors in ten rows of ten, each parsed from a hex string by Color.FromArgb.
    /// </summary>
    private static List<Color> GetDefaultColors()
    {
        return new List<Color>
        {
            Color.FromArgb("#000000"), Color.FromArgb("#333333"), Color.FromArgb("#666666"), Color.FromArgb("#808080"), Color.FromArgb("#999999"), Color.FromArgb("#B3B3B3"), Color.FromArgb("#CCCCCC"), Color.FromArgb("#E6E6E6"), Color.FromArgb("#F2F2F2"), Color.FromArgb("#FFFFFF"),
            Color.FromArgb("#FFFF00"), Color.FromArgb("#FFFFCC"), Color.FromArgb("#FFFF99"), Color.FromArgb("#FFFF66"), Color.FromArgb("#FFFF33"), Color.FromArgb("#CCCC00"), Color.FromArgb("#999900"), Color.FromArgb("#666600"), Color.FromArgb("#333300"), Color.FromArgb("#808000"),
            Color.FromArgb("#FF8000"), Color.FromArgb("#FFE5CC"), Color.FromArgb("#FFCC99"), Color.FromArgb("#FFB266"), Color.FromArgb("#FF9933"), Color.FromArgb("#CC6600"), Color.FromArgb("#994C00"), Color.FromArgb("#663300"), Color.FromArgb("#331900"), Color.FromArgb("#FF6600"),
            Color.FromArgb("#FF0000"), Color.FromArgb("#FFCCCC"), Color.FromArgb("#FF9999"), Color.FromArgb("#FF6666"), Color.FromArgb("#FF3333"), Color.FromArgb("#CC0000"), Color.FromArgb("#990000"), Color.FromArgb("#660000"), Color.FromArgb("#330000"), Color.FromArgb("#800000"),
            Color.FromArgb("#FF00FF"), Color.FromArgb("#FFCCFF"), Color.FromArgb("#FF99FF"), Color.FromArgb("#FF66FF"), Color.FromArgb("#FF33FF"), Color.FromArgb("#CC00CC"), Color.FromArgb("#990099"), Color.FromArgb("#660066"), Color.FromArgb("#330033"), Color.FromArgb("#FF0080"),
            Color.FromArgb("#8000FF"), Color.FromArgb("#E5CCFF"), Color.FromArgb("#CC99FF"), Color.FromArgb("#B266FF"), Color.FromArgb("#9933FF"), Color.FromArgb("#6600CC"), Color.FromArgb("#4C0099"), Color.FromArgb("#330066"), Color.FromArgb("#190033"), Color.FromArgb("#800080"),
            Color.FromArgb("#0000FF"), Color.FromArgb("#CCCCFF"), Color.FromArgb("#9999FF"), Color.FromArgb("#6666FF"), Color.FromArgb("#3333FF"), Color.FromArgb("#0000CC"), Color.FromArgb("#000099"), Color.FromArgb("#000066"), Color.FromArgb("#000033"), Color.FromArgb("#000080"),
            Color.FromArgb("#00FFFF"), Color.FromArgb("#CCFFFF"), Color.FromArgb("#99FFFF"), Color.FromArgb("#66FFFF"), Color.FromArgb("#33FFFF"), Color.FromArgb("#00CCCC"), Color.FromArgb("#009999"), Color.FromArgb("#006666"), Color.FromArgb("#003333"), Color.FromArgb("#008080"),
            Color.FromArgb("#00FF00"), Color.FromArgb("#CCFFCC"), Color.FromArgb("#99FF99"), Color.FromArgb("#66FF66"), Color.FromArgb("#33FF33"), Color.FromArgb("#00CC00"), Color.FromArgb("#009900"), Color.FromArgb("#006600"), Color.FromArgb("#003300"), Color.FromArgb("#008000")
        };
    }
}

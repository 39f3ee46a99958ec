/*
 * Builds the data template that turns each ImageInfo into a bordered card for the image list. The
 * factory lambda runs for each card the list creates, so every card gets its own controls, and
 * each binding path resolves against that card's ImageInfo binding context. The card stacks a
 * selection check box, the image preview, a fill-mode switch, the extension, a document count and
 * a row of buttons.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Platform;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

public partial class ImageFindReplacePage : ContentPage
{
    private static DataTemplate CreateImageItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var selectBox = new CheckBox();
            // Two-way, so ticking the box writes the new state back to IsSelected on the item.
            selectBox.SetBinding(CheckBox.IsCheckedProperty, nameof(ImageInfo.IsSelected), BindingMode.TwoWay);
            // ClassId carries the item's Id, tagging the check box with the item it belongs to.
            selectBox.SetBinding(Element.ClassIdProperty, nameof(ImageInfo.Id), BindingMode.TwoWay);

            var image = new Image { Aspect = Aspect.AspectFit };
            // DisplayImageData holds raw bytes, and the converter turns them into an ImageSource
            // for display.
            image.SetBinding(Image.SourceProperty, nameof(ImageInfo.DisplayImageData), converter: new ByteArrayToImageSourceConverter());

            var fillSwitch = new Switch();
            fillSwitch.SetBinding(Switch.IsToggledProperty, nameof(ImageInfo.IsFillMode), BindingMode.TwoWay);

            var extensionTap = new TapGestureRecognizer();
            // Binding.SelfPath makes the parameter the whole ImageInfo rather than one of its
            // properties; the buttons below do the same.
            extensionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, Binding.SelfPath);
            var extensionLabel = new Label();
            extensionLabel.SetBinding(Label.TextProperty, nameof(ImageInfo.Extension));
            extensionLabel.GestureRecognizers.Add(extensionTap);

            var countLabel = new Label();
            countLabel.SetBinding(Label.TextProperty, nameof(ImageInfo.DocumentCount));

            var resetButton = new Button();
            resetButton.SetBinding(Button.CommandParameterProperty, Binding.SelfPath);
            resetButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ImageInfo.ShowResetButton));

            // All three reset buttons bind to ShowResetButton, so they appear and hide together.
            var resetSizeButton = new Button();
            resetSizeButton.SetBinding(Button.CommandParameterProperty, Binding.SelfPath);
            resetSizeButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ImageInfo.ShowResetButton));

            var resetFillButton = new Button();
            resetFillButton.SetBinding(Button.CommandParameterProperty, Binding.SelfPath);
            resetFillButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ImageInfo.ShowResetButton));

            var optionsButton = new Button();
            optionsButton.SetBinding(Button.CommandParameterProperty, Binding.SelfPath);
            optionsButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ImageInfo.ShowOptionsButton));

            var documentsView = new HorizontalStackLayout { Spacing = 4 };
            // The row shows only the count, and hovering it shows the document names as a tooltip.
            documentsView.SetBinding(ToolTipProperties.TextProperty, nameof(ImageInfo.DocumentNames));
            documentsView.Children.Add(countLabel);

            var buttons = new HorizontalStackLayout { Spacing = 4 };
            buttons.Children.Add(resetButton);
            buttons.Children.Add(resetSizeButton);
            buttons.Children.Add(resetFillButton);
            buttons.Children.Add(optionsButton);

            var content = new VerticalStackLayout { Spacing = 4 };
            content.Children.Add(selectBox);
            content.Children.Add(image);
            content.Children.Add(fillSwitch);
            content.Children.Add(extensionLabel);
            content.Children.Add(documentsView);
            content.Children.Add(buttons);

            var card = new Border { Padding = 6, Content = content };
            // The card's background follows the item's BackgroundColor.
            card.SetBinding(VisualElement.BackgroundColorProperty, nameof(ImageInfo.BackgroundColor));
            return card;
        });
    }
}

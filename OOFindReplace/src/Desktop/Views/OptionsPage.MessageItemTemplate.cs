/*
 * Builds the visual tree for one message item in code: a dark, rounded Border around a three-row
 * Grid of labels bound to the message's properties. Each call to LoadDataTemplate returns a new
 * tree, and its object return type matches the Func<object> factory a DataTemplate takes. The
 * bindings set no source, so they resolve against whatever BindingContext each item is given. The
 * property names in the bindings must match the item type's properties, or those labels stay
 * empty.
 */
using OOFindReplace.Desktop.Converters;
using OOFindReplace.Desktop.ViewModels;
using Microsoft.Maui.Controls.Shapes;

namespace OOFindReplace.Desktop.Views;

public partial class OptionsPage : TabbedPage
{
    private sealed class MessageItemTemplate
    {
        internal object LoadDataTemplate()
        {
            var border = new Border
            {
                StrokeThickness = 1,
                BackgroundColor = Color.FromArgb("#1A1A1A"),
                Margin = new Thickness(0, 4),
                Padding = new Thickness(10),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(6) }
            };
            // The stroke binds to the same MessageColor as the type label's text, so the outline
            // and the type label share each message's color.
            border.SetBinding(Border.StrokeProperty, new Binding("MessageColor"));

            // The Auto column fits the type text, and the Star column takes the remaining width so
            // End can push the timestamp to the right. The Auto rows let the item grow with its
            // text.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                }
            };

            var typeLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 13
            };
            Grid.SetRow(typeLabel, 0);
            Grid.SetColumn(typeLabel, 0);
            typeLabel.SetBinding(Label.TextProperty, new Binding("MessageTypeDisplay"));
            typeLabel.SetBinding(Label.TextColorProperty, new Binding("MessageColor"));
            grid.Children.Add(typeLabel);

            var timestampLabel = new Label
            {
                TextColor = Color.FromArgb("#888888"),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(timestampLabel, 0);
            Grid.SetColumn(timestampLabel, 1);
            timestampLabel.SetBinding(Label.TextProperty, new Binding("FormattedTimestamp"));
            grid.Children.Add(timestampLabel);

            var sourceLabel = new Label
            {
                TextColor = Color.FromArgb("#AAAAAA"),
                FontSize = 11,
                Margin = new Thickness(0, 2, 0, 0)
            };
            Grid.SetRow(sourceLabel, 1);
            // The label spans both columns so the source and message text are not squeezed into
            // the narrow Auto column.
            Grid.SetColumnSpan(sourceLabel, 2);
            sourceLabel.SetBinding(Label.TextProperty, new Binding("Source"));
            // Visibility follows Source through StringNotEmptyConverter. Because row 1 is Auto, a
            // hidden label collapses that row.
            sourceLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Source", converter: new StringNotEmptyConverter()));
            grid.Children.Add(sourceLabel);

            var messageLabel = new Label
            {
                TextColor = Colors.White,
                FontSize = 13,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(0, 6, 0, 0)
            };
            Grid.SetRow(messageLabel, 2);
            Grid.SetColumnSpan(messageLabel, 2);
            messageLabel.SetBinding(Label.TextProperty, new Binding("Message"));

            // While IsClickable matches Value, the label turns light blue and underlined. When it
            // stops matching, the setters revert to white text with no decoration.
            var clickableTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsClickable"),
                Value = "True"
            };
            clickableTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = Color.FromArgb("#64B5F6")
            });
            clickableTrigger.Setters.Add(new Setter
            {
                Property = Label.TextDecorationsProperty,
                Value = TextDecorations.Underline
            });
            messageLabel.Triggers.Add(clickableTrigger);
            grid.Children.Add(messageLabel);

            border.Content = grid;
            return border;
        }
    }
}

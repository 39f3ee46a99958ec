using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using OOFindReplace.Desktop.Converters;

namespace OOFindReplace.Desktop.Views {
    public partial class ImageFindReplacePage : ContentPage {
        [MemberNotNull(nameof(ImagesCollectionView))]
        private void InitializeComponent() {
            var imageCellButtonStyle = new Style(typeof(Button)) {
                BasedOn = (Style)FindAppResource("DefaultButtonStyle")
            };
            imageCellButtonStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(6, 3) });
            imageCellButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 12d });
            imageCellButtonStyle.Setters.Add(new Setter { Property = VisualElement.MinimumHeightRequestProperty, Value = 28d });

            Resources = new ResourceDictionary {
                { "BoolToAspectConverter", new BoolToAspectConverter() },
                { "InverseBoolConverter", new InverseBoolConverter() },
                { "ByteArrayToImageSourceConverter", new ByteArrayToImageSourceConverter() },
                { "ImageCellButtonStyle", imageCellButtonStyle }
            };

            Title = "Find Replace Images";
            BackgroundColor = Colors.Black;

            var rootGrid = new Grid {
                RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)),
                Padding = new Thickness(10),
                RowSpacing = 10
            };

            // Header
            var headerGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto))
            };
            Grid.SetRow(headerGrid, 0);

            var titleLabel = new Label {
                Text = "Find Replace Images",
                FontSize = 24,
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(titleLabel, 0);
            headerGrid.Children.Add(titleLabel);

            var helpButton = new Button {
                Text = "❓",
                WidthRequest = 40,
                HeightRequest = 40,
                Style = (Style)FindAppResource("DefaultButtonStyle"),
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(helpButton, 1);
            ToolTipProperties.SetText(helpButton, "Help");
            helpButton.Clicked += OnHelpClicked;
            headerGrid.Children.Add(helpButton);

            var saveButton = CreateCommandButton(2, "Save And Return", "SaveAndCloseCommand");
            headerGrid.Children.Add(saveButton);

            rootGrid.Children.Add(headerGrid);

            // Extraction progress
            var progressGrid = new Grid();
            Grid.SetRow(progressGrid, 1);
            progressGrid.SetBinding(VisualElement.IsVisibleProperty, "IsExtracting");

            var progressStack = new VerticalStackLayout { Spacing = 10 };

            var progressLabel = new Label {
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.Center
            };
            progressLabel.SetBinding(Label.TextProperty, "ProgressText");
            progressStack.Children.Add(progressLabel);

            var progressBar = new ProgressBar {
                ProgressColor = Color.FromArgb("#34A853"),
                BackgroundColor = Color.FromArgb("#333333"),
                HeightRequest = 20
            };
            progressBar.SetBinding(ProgressBar.ProgressProperty, "ProgressValue");
            progressStack.Children.Add(progressBar);

            progressGrid.Children.Add(progressStack);
            rootGrid.Children.Add(progressGrid);

            // Extracted images
            var imagesScrollView = new ScrollView();
            Grid.SetRow(imagesScrollView, 2);
            imagesScrollView.SetBinding(VisualElement.IsVisibleProperty, "IsExtractingComplete");

            var collectionView = new CollectionView {
                SelectionMode = SelectionMode.None,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) {
                    Span = 3,
                    HorizontalItemSpacing = 10,
                    VerticalItemSpacing = 10
                },
                ItemTemplate = new DataTemplate(new ImageTemplateLoader { Page = this }.LoadDataTemplate)
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "ExtractedImages");
            ImagesCollectionView = collectionView;

            imagesScrollView.Content = collectionView;
            rootGrid.Children.Add(imagesScrollView);

            // Actions
            var actionsGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(1.1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0.9, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.4, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.3, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.2, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 10,
                Margin = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(actionsGrid, 3);

            actionsGrid.Children.Add(CreateCommandButton(0, "Export Images", "ExportImagesCommand"));
            actionsGrid.Children.Add(CreateCommandButton(1, "Select All", "SelectAllImagesCommand"));
            actionsGrid.Children.Add(CreateCommandButton(2, "Replace Selected With Image", "ReplaceSelectedWithImageCommand"));
            actionsGrid.Children.Add(CreateCommandButton(3, "Replace Selected With Text", "ReplaceSelectedWithTextCommand"));
            actionsGrid.Children.Add(CreateCommandButton(4, "Remove Selected Images", "RemoveSelectedImagesCommand"));

            var fillModeButton = CreateCommandButton(5, null, "ToggleFillModeCommand");
            fillModeButton.SetBinding(Button.TextProperty, "FillButtonText");
            fillModeButton.Margin = new Thickness(10, 0, 0, 0);
            actionsGrid.Children.Add(fillModeButton);

            var resetButton = CreateCommandButton(6, "Reset", "ResetAllImagesCommand");
            resetButton.Margin = new Thickness(10, 0, 0, 0);
            actionsGrid.Children.Add(resetButton);

            rootGrid.Children.Add(actionsGrid);

            // Status
            var statusLabel = new Label {
                TextColor = Colors.White,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(statusLabel, 4);
            statusLabel.SetBinding(Label.TextProperty, "StatusMessage");
            rootGrid.Children.Add(statusLabel);

            Content = rootGrid;
        }

        /// <summary>
        /// A null text leaves Text free for a binding, as the fill-mode button uses.
        /// </summary>
        private static Button CreateCommandButton(int column, string? text, string commandPath) {
            var button = new Button {
                Style = (Style)FindAppResource("DefaultButtonStyle")
            };
            if (text != null) {
                button.Text = text;
            }
            Grid.SetColumn(button, column);
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        private static object? FindAppResource(string key) {
            // A missing application or key gives null, so the button is left without the shared
            // style.
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
        }
    }
}

/*
 * Builds the options screen entirely in code as a tabbed page with three tabs, General, Messages
 * and About, each with its own header and Back button. The General tab binds its entries and
 * status labels to a Settings object, and the Messages tab binds its list to a Messages
 * collection. Both binding paths resolve against the page's BindingContext. The About tab and the
 * Messages counters use labels that are kept in fields, so that other methods of the class can
 * write to them after the layout exists. Buttons are wired to the class's click handlers as each
 * tab is built.
 */
using System.Diagnostics;
using Microsoft.Maui.Controls.Shapes;
using OOFindReplace.Desktop.Converters;
using OOFindReplace.Desktop.ViewModels;
using OOFindReplace.Desktop.Models;
using ExisOne.Client;

namespace OOFindReplace.Desktop.Views
{
    public partial class OptionsPage : TabbedPage
    {
        /// <summary>
        /// Assigned in InitializeComponent, which runs before the constructor fills them, so the
        /// null-forgiving initialisers hold as long as that order is kept.
        /// </summary>
        private ContentPage MessagesPage = null!;
        /// <summary>
        /// The three counter labels live on the Messages tab and exist only after
        /// CreateMessagesPage has run, so any code that updates them must run after
        /// InitializeComponent.
        /// </summary>
        private Label ErrorCountLabel = null!;
        private Label WarningCountLabel = null!;
        private Label InfoCountLabel = null!;
        private CollectionView MessagesCollectionView = null!;
        /// <summary>
        /// Kept as fields, like the labels below, because CreateAboutPage assigns them and later
        /// methods such as LoadSystemInfo and SetupView write their Text.
        /// </summary>
        private ContentPage AboutPage = null!;
        private Label VersionLabel = null!;
        private Label EditionLabel = null!;
        private Label SystemInfoLabel = null!;
        private Label HardwareIdLabel = null!;

        /// <summary>
        /// Builds the whole visual tree. The order in which the tabs are added to Children fixes
        /// the tab order General, Messages, About. Each factory call also assigns the label and
        /// collection fields it creates, so those fields are null until this method returns.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "StringNotEmptyConverter", new StringNotEmptyConverter() }
            };

            Title = "Options";
            BackgroundColor = Colors.Black;
            BarBackgroundColor = Color.FromArgb("#1A1A1A");
            BarTextColor = Color.FromArgb("#AAAAAA");
            SelectedTabColor = Color.FromArgb("#4CAF50");
            UnselectedTabColor = Color.FromArgb("#666666");
            NavigationPage.SetHasNavigationBar(this, false);

            Children.Add(CreateGeneralPage());

            MessagesPage = CreateMessagesPage();
            Children.Add(MessagesPage);

            AboutPage = CreateAboutPage();
            Children.Add(AboutPage);
        }

        /// <summary>
        /// Lays out the General tab: a two-column settings grid with one row per setting, inside a
        /// ScrollView below a header that holds the Back button.
        /// </summary>
        private ContentPage CreateGeneralPage()
        {
            // A single converter instance serves both as a page resource and as the converter
            // passed directly to the two installed-status bindings below.
            var installedTextConverter = new BoolToInstalledTextConverter();
            // Each tab builds its own Style instances, so changing a colour here does not affect
            // the other tabs' buttons.
            var defaultButtonStyle = CreateButtonStyle(Color.FromArgb("#34A853"));

            var generalPage = new ContentPage
            {
                Title = "General",
                BackgroundColor = Colors.Black,
                Resources = new ResourceDictionary
                {
                    { "BoolToInstalledTextConverter", installedTextConverter },
                    { "DefaultButtonStyle", defaultButtonStyle }
                }
            };

            var backButton = new Button { Text = "Back", Style = defaultButtonStyle };
            backButton.Clicked += OnBackClicked;

            var settingsGrid = new Grid
            {
                Padding = new Thickness(10),
                ColumnSpacing = 10,
                RowSpacing = 12,
                BackgroundColor = Colors.Black
            };
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            // Four Auto rows, one for each setting placed below in rows 0 to 3. Adding a setting
            // means raising this count as well.
            for (var row = 0; row < 4; row++)
            {
                settingsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            }

            // Backup directory
            settingsGrid.Add(CreateSettingLabel("Backup Directory:"), 0, 0);
            // The entry's TwoWay binding writes typed text back to Settings.BackupDirectory. The
            // Browse button next to it has its own handler.
            var backupEntry = CreatePathEntry("Settings.BackupDirectory");
            var browseBackupButton = new Button { Text = "Browse" };
            browseBackupButton.Clicked += OnBrowseBackupClicked;
            settingsGrid.Add(new HorizontalStackLayout { Spacing = 6, Children = { backupEntry, browseBackupButton } }, 1, 0);

            // Soffice path override
            settingsGrid.Add(CreateSettingLabel("Soffice Path Override:"), 0, 1);
            var sofficeEntry = CreatePathEntry("Settings.SofficePathOverride");
            // The placeholder is visible only while the bound override path is empty.
            sofficeEntry.Placeholder = "Optional override (soffice.exe)";
            var browseSofficeButton = new Button { Text = "Browse" };
            browseSofficeButton.Clicked += OnBrowseSofficeClicked;
            settingsGrid.Add(new HorizontalStackLayout { Spacing = 6, Children = { sofficeEntry, browseSofficeButton } }, 1, 1);

            // Installed office suites
            settingsGrid.Add(CreateSettingLabel("LibreOffice:"), 0, 2);
            var libreOfficeLabel = CreateSettingLabel(string.Empty);
            // A relative path; it resolves against the page's BindingContext, which the constructor
            // sets to the page.
            libreOfficeLabel.SetBinding(Label.TextProperty, new Binding("Settings.IsLibreOfficeInstalled", converter: installedTextConverter));
            // Column 1 of row 2 holds the converted installed status, aligned with its caption in
            // column 0.
            settingsGrid.Add(libreOfficeLabel, 1, 2);

            settingsGrid.Add(CreateSettingLabel("Apache OpenOffice:"), 0, 3);
            var openOfficeLabel = CreateSettingLabel(string.Empty);
            // Same pattern as the LibreOffice row: a one-way binding of the boolean through the
            // shared converter.
            openOfficeLabel.SetBinding(Label.TextProperty, new Binding("Settings.IsApacheOpenOfficeInstalled", converter: installedTextConverter));
            settingsGrid.Add(openOfficeLabel, 1, 3);

            var rootGrid = new Grid { BackgroundColor = Colors.Black };
            rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            // The header sits in the Auto row and the ScrollView in the Star row, so the
            // ScrollView takes the remaining height. The settings scroll while the header stays in
            // place.
            rootGrid.Add(CreateHeader("Options", backButton), 0, 0);
            rootGrid.Add(new ScrollView { BackgroundColor = Colors.Black, Content = settingsGrid }, 0, 1);

            generalPage.Content = rootGrid;
            return generalPage;
        }

        /// <summary>
        /// Lays out the Messages tab: a header with Copy All, Clear All and Back, then a row of
        /// per-severity counters, then the message list filling the rest of the page.
        /// </summary>
        private ContentPage CreateMessagesPage()
        {
            // Three styles that differ only in background colour, one for each header button.
            var defaultButtonStyle = CreateButtonStyle(Color.FromArgb("#34A853"));
            var clearButtonStyle = CreateButtonStyle(Color.FromArgb("#E53935"));
            var copyButtonStyle = CreateButtonStyle(Color.FromArgb("#1976D2"));

            var messagesPage = new ContentPage
            {
                Title = "Messages",
                BackgroundColor = Colors.Black,
                Resources = new ResourceDictionary
                {
                    { "DefaultButtonStyle", defaultButtonStyle },
                    { "ClearButtonStyle", clearButtonStyle },
                    { "CopyButtonStyle", copyButtonStyle }
                }
            };

            // A right margin of 10 separates each header button from the next one, because
            // CreateHeader sets no column spacing.
            var copyButton = new Button { Text = "Copy All", Style = copyButtonStyle, Margin = new Thickness(0, 0, 10, 0) };
            copyButton.Clicked += OnCopyMessagesClicked;
            var clearButton = new Button { Text = "Clear All", Style = clearButtonStyle, Margin = new Thickness(0, 0, 10, 0) };
            clearButton.Clicked += OnClearMessagesClicked;
            var backButton = new Button { Text = "Back", Style = defaultButtonStyle };
            backButton.Clicked += OnBackClicked;

            // These counts start at zero; UpdateMessageCounts keeps them current.
            ErrorCountLabel = new Label { Text = "Errors: 0", TextColor = Color.FromArgb("#F44336"), FontSize = 14 };
            WarningCountLabel = new Label { Text = "Warnings: 0", TextColor = Color.FromArgb("#FF9800"), FontSize = 14 };
            InfoCountLabel = new Label { Text = "Info: 0", TextColor = Color.FromArgb("#4CAF50"), FontSize = 14 };

            var countsLayout = new HorizontalStackLayout
            {
                Padding = new Thickness(10, 8),
                Spacing = 20,
                HorizontalOptions = LayoutOptions.Center,
                Children = { ErrorCountLabel, WarningCountLabel, InfoCountLabel }
            };

            // Single selection is used as a click gesture; the handler opens a clickable message's
            // link and then resets the selection.
            MessagesCollectionView = new CollectionView
            {
                BackgroundColor = Colors.Black,
                Margin = new Thickness(10),
                SelectionMode = SelectionMode.Single,
                EmptyView = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Label
                        {
                            // The EmptyView is shown whenever the bound Messages collection has no
                            // items.
                            Text = "No messages",
                            TextColor = Color.FromArgb("#888888"),
                            FontSize = 18,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = "Messages will appear here when the application logs errors or information.",
                            TextColor = Color.FromArgb("#666666"),
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 10, 0, 0)
                        }
                    }
                },
                ItemTemplate = new DataTemplate(new MessageItemTemplate().LoadDataTemplate)
            };
            // The string path "Messages" resolves against the inherited BindingContext, so the
            // list fills only if that context exposes a Messages property.
            MessagesCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Messages");
            // Every selection change reaches OnMessageSelected, including the change caused when
            // that handler clears the selection.
            MessagesCollectionView.SelectionChanged += OnMessageSelected;

            var rootGrid = new Grid { BackgroundColor = Colors.Black };
            rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            // The buttons land in header columns 1 to 3 in the order given, so they appear left to
            // right as Copy All, Clear All, Back.
            rootGrid.Add(CreateHeader("Messages", copyButton, clearButton, backButton), 0, 0);
            rootGrid.Add(countsLayout, 0, 1);
            rootGrid.Add(MessagesCollectionView, 0, 2);

            messagesPage.Content = rootGrid;
            return messagesPage;
        }

        /// <summary>
        /// The About tab: product name, version, edition, system details and hardware ID. The
        /// labels start with placeholder text that PopulateAboutTab overwrites.
        /// </summary>
        private ContentPage CreateAboutPage()
        {
            // The Back button uses the same green style as the other tabs. The link style below is
            // used only by the About tab's text-like buttons.
            var defaultButtonStyle = CreateButtonStyle(Color.FromArgb("#34A853"));
            // A transparent background, zero padding and zero margin make these buttons render as
            // plain coloured text links.
            var linkButtonStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Transparent },
                    new Setter { Property = Button.TextColorProperty, Value = Color.FromArgb("#4FC3F7") },
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.None },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) }
                }
            };

            var aboutPage = new ContentPage
            {
                Title = "About",
                BackgroundColor = Colors.Black,
                Resources = new ResourceDictionary
                {
                    { "DefaultButtonStyle", defaultButtonStyle },
                    { "LinkButtonStyle", linkButtonStyle }
                }
            };

            var backButton = new Button { Text = "Back", Style = defaultButtonStyle };
            backButton.Clicked += OnBackClicked;

            // A fixed 100 by 100 rounded frame that centres a large emoji label as the app icon.
            var iconBorder = new Border
            {
                BackgroundColor = Color.FromArgb("#2A2A2A"),
                StrokeThickness = 2,
                Stroke = new SolidColorBrush(Color.FromArgb("#4CAF50")),
                WidthRequest = 100,
                HeightRequest = 100,
                HorizontalOptions = LayoutOptions.Center,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(15) },
                Content = new Label
                {
                    Text = "📄",
                    FontSize = 48,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };

            // The "Loading..." text stays visible until some method sets VersionLabel.Text.
            VersionLabel = new Label
            {
                Text = "Version: Loading...",
                FontSize = 16,
                TextColor = Color.FromArgb("#4CAF50"),
                HorizontalOptions = LayoutOptions.Center
            };

            // The default text is replaced by PopulateAboutTab with the edition derived from the license
            // state.
            EditionLabel = new Label
            {
                Text = "Professional Edition",
                FontSize = 14,
                TextColor = Color.FromArgb("#888888"),
                HorizontalOptions = LayoutOptions.Center
            };

            // WordWrap lets the multi-line OS, .NET and build text wrap inside the system-info
            // box.
            SystemInfoLabel = new Label
            {
                Text = "Loading system info...",
                FontSize = 12,
                TextColor = Color.FromArgb("#AAAAAA"),
                LineBreakMode = LineBreakMode.WordWrap
            };

            // CharacterWrap lets a long identifier with no spaces break at any character instead
            // of overflowing the box.
            HardwareIdLabel = new Label
            {
                Text = "Hardware ID: Loading...",
                FontSize = 11,
                TextColor = Color.FromArgb("#666666"),
                LineBreakMode = LineBreakMode.CharacterWrap
            };

            // Groups a heading with SystemInfoLabel and HardwareIdLabel. Because those are the
            // field instances, later writes to their Text appear inside this box.
            var systemInfoBorder = new Border
            {
                BackgroundColor = Color.FromArgb("#1A1A1A"),
                Padding = new Thickness(15),
                Margin = new Thickness(0, 10),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                Content = new VerticalStackLayout
                {
                    Spacing = 8,
                    Children =
                    {
                        new Label
                        {
                            Text = "System Information",
                            FontSize = 14,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.FromArgb("#4CAF50")
                        },
                        SystemInfoLabel,
                        HardwareIdLabel
                    }
                }
            };

            // Four link buttons, each with its own handler, laid out in one centred row.
            var websiteButton = new Button { Text = "Website", Style = linkButtonStyle };
            websiteButton.Clicked += OnWebsiteClicked;
            var supportButton = new Button { Text = "Contact Support", Style = linkButtonStyle };
            supportButton.Clicked += OnSupportClicked;
            var licenseInfoButton = new Button { Text = "License Information", Style = linkButtonStyle };
            licenseInfoButton.Clicked += OnLicenseInfoClicked;
            var checkLicenseButton = new Button { Text = "Check License Status", Style = linkButtonStyle };
            checkLicenseButton.Clicked += OnCheckLicenseStatusClicked;

            var linksLayout = new HorizontalStackLayout
            {
                Spacing = 20,
                HorizontalOptions = LayoutOptions.Center,
                Children = { websiteButton, supportButton, licenseInfoButton, checkLicenseButton }
            };

            var contentLayout = new VerticalStackLayout
            {
                Padding = new Thickness(20),
                Spacing = 20,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    iconBorder,
                    new Label
                    {
                        Text = "Open Office Find and Replace",
                        FontSize = 22,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Colors.White,
                        HorizontalOptions = LayoutOptions.Center
                    },
                    VersionLabel,
                    EditionLabel,
                    new BoxView
                    {
                        HeightRequest = 1,
                        BackgroundColor = Color.FromArgb("#333333"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 10)
                    },
                    new Label
                    {
                        Text = "Batch find and replace text, formatting, and images in OpenDocument files (ODT, ODS, ODP).",
                        FontSize = 14,
                        TextColor = Color.FromArgb("#AAAAAA"),
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        MaximumWidthRequest = 400
                    },
                    systemInfoBorder,
                    linksLayout,
                    new Label
                    {
                        Text = "© 2025 Contoso, LLC. All rights reserved.",
                        FontSize = 12,
                        TextColor = Color.FromArgb("#666666"),
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 10, 0, 0)
                    }
                }
            };

            // The same two-row layout as the General tab: the header in the Auto row and the
            // scrolling content in the Star row.
            var rootGrid = new Grid { BackgroundColor = Colors.Black };
            rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            rootGrid.Add(CreateHeader("About", backButton), 0, 0);
            rootGrid.Add(new ScrollView { BackgroundColor = Colors.Black, Content = contentLayout }, 0, 1);

            aboutPage.Content = rootGrid;
            return aboutPage;
        }

        /// <summary>
        /// Shared by all three tabs. The title goes in a Star column 0, and each button gets its
        /// own Auto column after it. For example, the Messages tab passes three buttons, which
        /// gives four columns with the buttons at columns 1, 2 and 3. With no buttons, only the
        /// title column exists.
        /// </summary>
        private static Grid CreateHeader(string title, params Button[] buttons)
        {
            // The zero bottom padding lets the content row start directly under the header.
            var header = new Grid { Padding = new Thickness(10, 10, 10, 0) };
            header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            header.Add(new Label
            {
                Text = title,
                FontSize = 24,
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }, 0, 0);

            // Each pass adds one Auto column before placing buttons[i] into it at i + 1, so column
            // indices always match the definitions.
            for (var i = 0; i < buttons.Length; i++)
            {
                header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                header.Add(buttons[i], i + 1, 0);
            }

            return header;
        }

        /// <summary>
        /// Vertical centring aligns each caption with the taller entry and button row beside it in
        /// the settings grid.
        /// </summary>
        private static Label CreateSettingLabel(string text)
        {
            return new Label
            {
                Text = text,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Colors.White
            };
        }

        /// <summary>
        /// Creates a path text box whose TwoWay binding on bindingPath both shows the current value
        /// and writes edits back to the source.
        /// </summary>
        private static Entry CreatePathEntry(string bindingPath)
        {
            var entry = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Colors.White,
                BackgroundColor = Color.FromArgb("#222222")
            };
            // TwoWay mode is explicit so that typing in the entry updates the bound settings
            // property.
            entry.SetBinding(Entry.TextProperty, new Binding(bindingPath, BindingMode.TwoWay));
            return entry;
        }

        /// <summary>
        /// Builds a Button style with the given background and shared text colour, corner radius,
        /// padding and minimum height. Callers apply it directly through Style instead of looking
        /// it up from resources.
        /// </summary>
        private static Style CreateButtonStyle(Color backgroundColor)
        {
            // MinimumHeightRequest is given as the double 35d to match the property's type.
            // CornerRadius takes an int, so 5 is used as is.
            return new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = backgroundColor },
                    new Setter { Property = Button.TextColorProperty, Value = Colors.White },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 5 },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(10, 5) },
                    new Setter { Property = VisualElement.MinimumHeightRequestProperty, Value = 35d }
                }
            };
        }

        /// <summary>
        /// Nothing calls it: PopulateAboutTab, which the constructor runs, fills the same labels.
        /// It only uses static sources and not bindings.
        /// </summary>
        private void SetupView()
        {
            // Set version from DLL
            var version = AppInfo.Current.VersionString;
            // AppInfo.Current.VersionString is the app's display version from its package
            // metadata.
            VersionLabel.Text = $"Version: {version}";

            // Set edition from the activation state
            var isLicensed = ActivationState.IsActivated;
            // The edition depends only on ActivationState.IsActivated: true shows Professional
            // Edition and false shows Community Edition.
            EditionLabel.Text = isLicensed ? "Professional Edition" : "Community Edition";

            // Get system info
            LoadSystemInfo();
        }

        private void LoadSystemInfo()
        {
            // One try covers every step. If a later step throws, the labels already set keep their
            // new text and the rest keep their placeholder text.
            try
            {
                // Hardware ID (from the licence service)
                var hardwareId = Application.Current?.Handler?.MauiContext?.Services.GetService<OOFindReplace.Services.ILicenseClientService>()?.GetHardwareId();
                // The null-conditional chain gives null if there is no current application,
                // handler, context or registered service. Interpolating null yields an empty
                // string, so the label then reads "Hardware ID: " with nothing after it.
                HardwareIdLabel.Text = $"Hardware ID: {hardwareId}";

                // System info
                var osVersion = System.Environment.OSVersion.VersionString;
                // Environment.Version is the version of the running runtime, not the version the
                // app was built against.
                var dotNetVersion = System.Environment.Version.ToString();
                // The build time is the file's local last-write time, formatted as year-month-day
                // and a 24-hour clock with seconds.
                var buildDate = GetBuildDate().ToString("yyyy-MM-dd HH:mm:ss");

                // The three facts are joined with newline characters so the word-wrapping label
                // shows them on separate lines.
                SystemInfoLabel.Text = $"OS: {osVersion}\n.NET: {dotNetVersion}\nBuild: {buildDate}";
            }
            catch (Exception ex)
            {
                // The error goes only to debug output and is not shown to the user, who sees the
                // placeholder text instead.
                System.Diagnostics.Debug.WriteLine($"Error loading system info: {ex.Message}");
            }
        }

        /// <summary>
        /// The time the app's assembly file was written.
        /// </summary>
        private static DateTime GetBuildDate() => File.GetLastWriteTime(typeof(OptionsPage).Assembly.Location);
    }
}

/*
 * Builds the page in code; each formatting row binds three radio buttons to one ParameterToEdit
 * value through converters.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using OOFindReplace.Desktop.Converters;

namespace OOFindReplace.Desktop.Views;

public partial class SetFindFormattingOptionsPage : ContentPage
{
	/// <summary>
	/// Lets the compiler treat StylePicker as non-null after this call, since the method assigns
	/// it.
	/// </summary>
	[MemberNotNull("StylePicker")]
	private void InitializeComponent()
	{
		NameScope.SetNameScope(this, NameScope.GetNameScope(this) ?? new NameScope());
		var buttonStyle = new Style(typeof(Button))
		{
			Setters =
			{
				new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Gray },
				new Setter { Property = Button.TextColorProperty, Value = Colors.White },
				new Setter { Property = Button.BorderColorProperty, Value = Colors.DarkGray },
				new Setter { Property = Button.BorderWidthProperty, Value = 1d },
				new Setter { Property = Button.CornerRadiusProperty, Value = 5 },
				new Setter { Property = Button.PaddingProperty, Value = new Microsoft.Maui.Thickness(10d, 5d) },
				new Setter
				{
					Property = VisualStateManager.VisualStateGroupsProperty,
					Value = new VisualStateGroupList
					{
						new VisualStateGroup
						{
							Name = "CommonStates",
							States =
							{
								new VisualState { Name = "Normal" },
								new VisualState
								{
									Name = "PointerOver",
									Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.LightGray } }
								},
								new VisualState
								{
									Name = "Pressed",
									Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.DarkGray } }
								},
								new VisualState
								{
									Name = "Disabled",
									Setters = { new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 } }
								}
							}
						}
					}
				}
			}
		};

		var anyConverter = new FormattingTriStateToBooleanConverter { TargetState = "Any" };
		var isConverter = new FormattingTriStateToBooleanConverter { TargetState = "Is" };
		var isNotConverter = new FormattingTriStateToBooleanConverter { TargetState = "IsNot" };
		var isStateVisibleConverter = new IsStateToVisibilityConverter();
		var resourceDictionary = new ResourceDictionary();
		Resources = resourceDictionary;
		resourceDictionary["AnyConverter"] = anyConverter;
		resourceDictionary["IsConverter"] = isConverter;
		resourceDictionary["IsNotConverter"] = isNotConverter;
		resourceDictionary["IsNotAnyConverter"] = new IsNotAnyStateConverter();
		resourceDictionary["IsStateVisibleConverter"] = isStateVisibleConverter;
		resourceDictionary["ActionButtonStyle"] = buttonStyle;
		SetValue(Page.TitleProperty, "Set Find Formatting Options");
		SetValue(VisualElement.BackgroundColorProperty, Colors.Black);
		Resources = resourceDictionary;
		Grid grid = new Grid();
		Label titleLabel = new Label();
		Button helpButton = new Button();
		Button closeButton = new Button();
		Label instructionsLabel = new Label();
		Label instructionsText = new Label();
		Label textToFindLabel = new Label();
		Grid findTextGrid = new Grid();
		Entry findTextEntry = new Entry();
		BoxView underlineLine = new BoxView();
		BoxView strikeThruLine = new BoxView();
		ScrollView contentScrollView = new ScrollView();
		Grid optionsGrid = new Grid();
		Label italicsLabel = new Label();
		Border italicsAnyBorder = new Border();
		RadioButton italicsAnyRadio = new RadioButton();
		Border italicsYesBorder = new Border();
		RadioButton italicsYesRadio = new RadioButton();
		Border italicsNoBorder = new Border();
		RadioButton italicsNoRadio = new RadioButton();
		Label underlineLabel = new Label();
		Border underlineAnyBorder = new Border();
		RadioButton underlineAnyRadio = new RadioButton();
		Border underlineYesBorder = new Border();
		RadioButton underlineYesRadio = new RadioButton();
		Border underlineNoBorder = new Border();
		RadioButton underlineNoRadio = new RadioButton();
		Label boldLabel = new Label();
		Border boldAnyBorder = new Border();
		RadioButton boldAnyRadio = new RadioButton();
		Border boldYesBorder = new Border();
		RadioButton boldYesRadio = new RadioButton();
		Border boldNoBorder = new Border();
		RadioButton boldNoRadio = new RadioButton();
		Label strikeThruLabel = new Label();
		Border strikeThruAnyBorder = new Border();
		RadioButton strikeThruAnyRadio = new RadioButton();
		Border strikeThruYesBorder = new Border();
		RadioButton strikeThruYesRadio = new RadioButton();
		Border strikeThruNoBorder = new Border();
		RadioButton strikeThruNoRadio = new RadioButton();
		Label fontColorLabel = new Label();
		HorizontalStackLayout fontColorSwatchRow = new HorizontalStackLayout();
		Border fontColorSwatchBorder = new Border();
		BoxView fontColorSwatch = new BoxView();
		Button selectFontColorButton = new Button();
		Border fontColorAnyBorder = new Border();
		RadioButton fontColorAnyRadio = new RadioButton();
		Border fontColorYesBorder = new Border();
		RadioButton fontColorYesRadio = new RadioButton();
		Border fontColorNoBorder = new Border();
		RadioButton fontColorNoRadio = new RadioButton();
		Label highlightColorLabel = new Label();
		HorizontalStackLayout highlightColorSwatchRow = new HorizontalStackLayout();
		Border highlightColorSwatchBorder = new Border();
		BoxView highlightColorSwatch = new BoxView();
		Button selectHighlightColorButton = new Button();
		Border highlightColorAnyBorder = new Border();
		RadioButton highlightColorAnyRadio = new RadioButton();
		Border highlightColorYesBorder = new Border();
		RadioButton highlightColorYesRadio = new RadioButton();
		Border highlightColorNoBorder = new Border();
		RadioButton highlightColorNoRadio = new RadioButton();
		Label styleLabel = new Label();
		Border styleAnyBorder = new Border();
		RadioButton styleAnyRadio = new RadioButton();
		Border styleYesBorder = new Border();
		RadioButton styleYesRadio = new RadioButton();
		Border styleNoBorder = new Border();
		RadioButton styleNoRadio = new RadioButton();
		Label vertAlignLabel = new Label();
		Border vertAlignAnyBorder = new Border();
		RadioButton vertAlignAnyRadio = new RadioButton();
		Border vertAlignYesBorder = new Border();
		RadioButton vertAlignYesRadio = new RadioButton();
		Border vertAlignNoBorder = new Border();
		RadioButton vertAlignNoRadio = new RadioButton();
		StylePicker = new Picker();
		NameScope.GetNameScope(this).RegisterName("StylePicker", StylePicker);
		if (StylePicker.StyleId == null)
		{
			StylePicker.StyleId = "StylePicker";
		}

		//grid
		grid.RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star));
		grid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star));
		grid.Padding = new Microsoft.Maui.Thickness(10d);
		grid.RowSpacing = 5d;
		grid.ColumnSpacing = 10d;
		//titleLabel
		Grid.SetRow(titleLabel, 0);
		Grid.SetColumn(titleLabel, 0);
		Grid.SetColumnSpan(titleLabel, 2);
		titleLabel.Text = "Set Find Text Formatting";
		titleLabel.FontSize = 24;
		titleLabel.TextColor = Colors.White;
		titleLabel.HorizontalOptions = LayoutOptions.Center;
		titleLabel.Margin = new Microsoft.Maui.Thickness(0d, 0d, 0d, 10d);
		grid.Children.Add(titleLabel);
		//helpButton
		Grid.SetRow(helpButton, 0);
		Grid.SetColumn(helpButton, 1);
		helpButton.Text = "❓";
		helpButton.WidthRequest = 40;
		helpButton.Style = buttonStyle;
		ToolTipProperties.SetText(helpButton, "Help");
		helpButton.HorizontalOptions = LayoutOptions.End;
		helpButton.VerticalOptions = LayoutOptions.Center;
		helpButton.Clicked += OnHelpClicked;
		grid.Children.Add(helpButton);
		//closeButton
		Grid.SetRow(closeButton, 0);
		Grid.SetColumn(closeButton, 1);
		closeButton.Text = "Close Window";
		closeButton.Style = buttonStyle;
		closeButton.HorizontalOptions = LayoutOptions.End;
		closeButton.Margin = new Microsoft.Maui.Thickness(0d, 0d, 50d, 0d);
		closeButton.VerticalOptions = LayoutOptions.Center;
		closeButton.SetBinding(Button.CommandProperty, new Binding("CloseWindowCommand"));
		grid.Children.Add(closeButton);
		//instructionsLabel
		Grid.SetRow(instructionsLabel, 1);
		Grid.SetColumn(instructionsLabel, 0);
		instructionsLabel.Text = "Instructions:";
		instructionsLabel.TextColor = Colors.White;
		instructionsLabel.VerticalOptions = LayoutOptions.Start;
		grid.Children.Add(instructionsLabel);
		//instructionsText
		Grid.SetRow(instructionsText, 1);
		Grid.SetColumn(instructionsText, 1);
		instructionsText.TextColor = Colors.White;
		instructionsText.VerticalOptions = LayoutOptions.Start;
		instructionsText.LineBreakMode = LineBreakMode.WordWrap;
		instructionsText.Text = "In this screen set special formatting options for the text to find. Leaving default setting (any) on means it does not matter how the text is formatted in your document(s). If you want to look for (example) text that is italisized, select \"In Italics\". If it must not be in italics, select \"Not In Italics\"";
		grid.Children.Add(instructionsText);
		//textToFindLabel
		Grid.SetRow(textToFindLabel, 2);
		Grid.SetColumn(textToFindLabel, 0);
		textToFindLabel.Text = "Text to find:";
		textToFindLabel.TextColor = Colors.White;
		textToFindLabel.VerticalOptions = LayoutOptions.Center;
		grid.Children.Add(textToFindLabel);
		//findTextGrid
		Grid.SetRow(findTextGrid, 2);
		Grid.SetColumn(findTextGrid, 1);
		//findTextEntry
		findTextEntry.SetBinding(Entry.TextProperty, new Binding("ParameterToEdit.TextToFind"));
		findTextEntry.IsEnabled = true;
		findTextEntry.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ParameterToEdit.ActualFindHighlightColor"));
		findTextEntry.SetBinding(Entry.TextColorProperty, new Binding("ParameterToEdit.ActualFindFontColor"));
		findTextEntry.VerticalOptions = LayoutOptions.Center;
		findTextEntry.SetBinding(Entry.FontAttributesProperty, new Binding("ParameterToEdit.CalculatedFontAttributes"));
		findTextGrid.Children.Add(findTextEntry);
		//underlineLine
		underlineLine.HeightRequest = 2d;
		underlineLine.BackgroundColor = Colors.Green;
		underlineLine.HorizontalOptions = LayoutOptions.Fill;
		underlineLine.VerticalOptions = LayoutOptions.End;
		underlineLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("ParameterToEdit.FindUnderline", converter: isStateVisibleConverter));
		findTextGrid.Children.Add(underlineLine);
		//strikeThruLine
		strikeThruLine.HeightRequest = 1d;
		strikeThruLine.BackgroundColor = Colors.Red;
		strikeThruLine.HorizontalOptions = LayoutOptions.Fill;
		strikeThruLine.VerticalOptions = LayoutOptions.Center;
		strikeThruLine.Margin = new Microsoft.Maui.Thickness(0d);
		strikeThruLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("ParameterToEdit.FindStrikeThru", converter: isStateVisibleConverter));
		findTextGrid.Children.Add(strikeThruLine);
		grid.Children.Add(findTextGrid);
		//contentScrollView
		Grid.SetRow(contentScrollView, 3);
		Grid.SetColumn(contentScrollView, 0);
		Grid.SetColumnSpan(contentScrollView, 2);
		//optionsGrid
		optionsGrid.RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto));
		optionsGrid.ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto));
		optionsGrid.RowSpacing = 10d;
		optionsGrid.ColumnSpacing = 10d;
		//Styles
		var radioButtonStyle = new Style(typeof(RadioButton))
		{
			Setters =
			{
				new Setter { Property = RadioButton.TextColorProperty, Value = Colors.White },
				new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
			}
		};
		optionsGrid.Resources.Add(radioButtonStyle);
		//labelStyle
		var labelStyle = new Style(typeof(Label))
		{
			Setters =
			{
				new Setter { Property = Label.TextColorProperty, Value = Colors.White },
				new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
			}
		};
		optionsGrid.Resources.Add(labelStyle);
		//italicsLabel
		Grid.SetRow(italicsLabel, 0);
		Grid.SetColumn(italicsLabel, 0);
		italicsLabel.Text = "Italics:";
		optionsGrid.Children.Add(italicsLabel);
		//italicsAnyBorder
		Grid.SetRow(italicsAnyBorder, 0);
		Grid.SetColumn(italicsAnyBorder, 2);
		italicsAnyBorder.BackgroundColor = Colors.Gray;
		italicsAnyBorder.HorizontalOptions = LayoutOptions.Fill;
		italicsAnyBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//italicsAnyRadio
		italicsAnyRadio.Content = "Any";
		italicsAnyRadio.GroupName = "ItalicsGroup";
		italicsAnyRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindItalics", BindingMode.TwoWay, anyConverter));
		italicsAnyBorder.Content = italicsAnyRadio;
		optionsGrid.Children.Add(italicsAnyBorder);
		//italicsYesBorder
		Grid.SetRow(italicsYesBorder, 0);
		Grid.SetColumn(italicsYesBorder, 3);
		italicsYesBorder.BackgroundColor = Colors.Gray;
		italicsYesBorder.HorizontalOptions = LayoutOptions.Fill;
		italicsYesBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//italicsYesRadio
		italicsYesRadio.Content = "In Italics";
		italicsYesRadio.GroupName = "ItalicsGroup";
		italicsYesRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindItalics", BindingMode.TwoWay, isConverter));
		italicsYesBorder.Content = italicsYesRadio;
		optionsGrid.Children.Add(italicsYesBorder);
		//italicsNoBorder
		Grid.SetRow(italicsNoBorder, 0);
		Grid.SetColumn(italicsNoBorder, 4);
		italicsNoBorder.BackgroundColor = Colors.Gray;
		italicsNoBorder.HorizontalOptions = LayoutOptions.Fill;
		italicsNoBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//italicsNoRadio
		italicsNoRadio.Content = "Not In Italics";
		italicsNoRadio.GroupName = "ItalicsGroup";
		italicsNoRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindItalics", BindingMode.TwoWay, isNotConverter));
		italicsNoBorder.Content = italicsNoRadio;
		optionsGrid.Children.Add(italicsNoBorder);
		//underlineLabel
		Grid.SetRow(underlineLabel, 1);
		Grid.SetColumn(underlineLabel, 0);
		underlineLabel.Text = "Underline:";
		optionsGrid.Children.Add(underlineLabel);
		//underlineAnyBorder
		Grid.SetRow(underlineAnyBorder, 1);
		Grid.SetColumn(underlineAnyBorder, 2);
		underlineAnyBorder.BackgroundColor = Colors.Gray;
		underlineAnyBorder.HorizontalOptions = LayoutOptions.Fill;
		underlineAnyBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//underlineAnyRadio
		underlineAnyRadio.Content = "Any";
		underlineAnyRadio.GroupName = "UnderlineGroup";
		underlineAnyRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindUnderline", BindingMode.TwoWay, anyConverter));
		underlineAnyBorder.Content = underlineAnyRadio;
		optionsGrid.Children.Add(underlineAnyBorder);
		//underlineYesBorder
		Grid.SetRow(underlineYesBorder, 1);
		Grid.SetColumn(underlineYesBorder, 3);
		underlineYesBorder.BackgroundColor = Colors.Gray;
		underlineYesBorder.HorizontalOptions = LayoutOptions.Fill;
		underlineYesBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//underlineYesRadio
		underlineYesRadio.Content = "Underlined";
		underlineYesRadio.GroupName = "UnderlineGroup";
		underlineYesRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindUnderline", BindingMode.TwoWay, isConverter));
		underlineYesBorder.Content = underlineYesRadio;
		optionsGrid.Children.Add(underlineYesBorder);
		//underlineNoBorder
		Grid.SetRow(underlineNoBorder, 1);
		Grid.SetColumn(underlineNoBorder, 4);
		underlineNoBorder.BackgroundColor = Colors.Gray;
		underlineNoBorder.HorizontalOptions = LayoutOptions.Fill;
		underlineNoBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//underlineNoRadio
		underlineNoRadio.Content = "Not Underlined";
		underlineNoRadio.GroupName = "UnderlineGroup";
		underlineNoRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindUnderline", BindingMode.TwoWay, isNotConverter));
		underlineNoBorder.Content = underlineNoRadio;
		optionsGrid.Children.Add(underlineNoBorder);
		//boldLabel
		Grid.SetRow(boldLabel, 2);
		Grid.SetColumn(boldLabel, 0);
		boldLabel.Text = "Bold:";
		optionsGrid.Children.Add(boldLabel);
		//boldAnyBorder
		Grid.SetRow(boldAnyBorder, 2);
		Grid.SetColumn(boldAnyBorder, 2);
		boldAnyBorder.BackgroundColor = Colors.Gray;
		boldAnyBorder.HorizontalOptions = LayoutOptions.Fill;
		boldAnyBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//boldAnyRadio
		boldAnyRadio.Content = "Any";
		boldAnyRadio.GroupName = "BoldGroup";
		boldAnyRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindBold", BindingMode.TwoWay, anyConverter));
		boldAnyBorder.Content = boldAnyRadio;
		optionsGrid.Children.Add(boldAnyBorder);
		//boldYesBorder
		Grid.SetRow(boldYesBorder, 2);
		Grid.SetColumn(boldYesBorder, 3);
		boldYesBorder.BackgroundColor = Colors.Gray;
		boldYesBorder.HorizontalOptions = LayoutOptions.Fill;
		boldYesBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//boldYesRadio
		boldYesRadio.Content = "Bold";
		boldYesRadio.GroupName = "BoldGroup";
		boldYesRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindBold", BindingMode.TwoWay, isConverter));
		boldYesBorder.Content = boldYesRadio;
		optionsGrid.Children.Add(boldYesBorder);
		//boldNoBorder
		Grid.SetRow(boldNoBorder, 2);
		Grid.SetColumn(boldNoBorder, 4);
		boldNoBorder.BackgroundColor = Colors.Gray;
		boldNoBorder.HorizontalOptions = LayoutOptions.Fill;
		boldNoBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//boldNoRadio
		boldNoRadio.Content = "Not Bold";
		boldNoRadio.GroupName = "BoldGroup";
		boldNoRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindBold", BindingMode.TwoWay, isNotConverter));
		boldNoBorder.Content = boldNoRadio;
		optionsGrid.Children.Add(boldNoBorder);
		//strikeThruLabel
		Grid.SetRow(strikeThruLabel, 3);
		Grid.SetColumn(strikeThruLabel, 0);
		strikeThruLabel.Text = "Strike Thru:";
		optionsGrid.Children.Add(strikeThruLabel);
		//strikeThruAnyBorder
		Grid.SetRow(strikeThruAnyBorder, 3);
		Grid.SetColumn(strikeThruAnyBorder, 2);
		strikeThruAnyBorder.BackgroundColor = Colors.Gray;
		strikeThruAnyBorder.HorizontalOptions = LayoutOptions.Fill;
		strikeThruAnyBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//strikeThruAnyRadio
		strikeThruAnyRadio.Content = "Any";
		strikeThruAnyRadio.GroupName = "StrikeThruGroup";
		strikeThruAnyRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindStrikeThru", BindingMode.TwoWay, anyConverter));
		strikeThruAnyBorder.Content = strikeThruAnyRadio;
		optionsGrid.Children.Add(strikeThruAnyBorder);
		//strikeThruYesBorder
		Grid.SetRow(strikeThruYesBorder, 3);
		Grid.SetColumn(strikeThruYesBorder, 3);
		strikeThruYesBorder.BackgroundColor = Colors.Gray;
		strikeThruYesBorder.HorizontalOptions = LayoutOptions.Fill;
		strikeThruYesBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//strikeThruYesRadio
		strikeThruYesRadio.Content = "Strike Thru";
		strikeThruYesRadio.GroupName = "StrikeThruGroup";
		strikeThruYesRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindStrikeThru", BindingMode.TwoWay, isConverter));
		strikeThruYesBorder.Content = strikeThruYesRadio;
		optionsGrid.Children.Add(strikeThruYesBorder);
		//strikeThruNoBorder
		Grid.SetRow(strikeThruNoBorder, 3);
		Grid.SetColumn(strikeThruNoBorder, 4);
		strikeThruNoBorder.BackgroundColor = Colors.Gray;
		strikeThruNoBorder.HorizontalOptions = LayoutOptions.Fill;
		strikeThruNoBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//strikeThruNoRadio
		strikeThruNoRadio.Content = "Not Strike Thru";
		strikeThruNoRadio.GroupName = "StrikeThruGroup";
		strikeThruNoRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindStrikeThru", BindingMode.TwoWay, isNotConverter));
		strikeThruNoBorder.Content = strikeThruNoRadio;
		optionsGrid.Children.Add(strikeThruNoBorder);
		//fontColorLabel
		Grid.SetRow(fontColorLabel, 4);
		Grid.SetColumn(fontColorLabel, 0);
		fontColorLabel.Text = "Font Color:";
		optionsGrid.Children.Add(fontColorLabel);
		//fontColorSwatchRow
		Grid.SetRow(fontColorSwatchRow, 4);
		Grid.SetColumn(fontColorSwatchRow, 1);
		fontColorSwatchRow.Spacing = 5d;
		fontColorSwatchRow.VerticalOptions = LayoutOptions.Center;
		//fontColorSwatchBorder
		fontColorSwatchBorder.Stroke = Brush.White;
		fontColorSwatchBorder.StrokeThickness = 1d;
		fontColorSwatchBorder.Padding = new Microsoft.Maui.Thickness(1d);
		fontColorSwatchBorder.HorizontalOptions = LayoutOptions.Start;
		fontColorSwatchBorder.VerticalOptions = LayoutOptions.Center;

		//fontColorSwatch
		fontColorSwatch.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ParameterToEdit.ActualFindFontColor"));
		fontColorSwatch.WidthRequest = 10d;
		fontColorSwatch.HeightRequest = 20d;
		fontColorSwatchBorder.Content = fontColorSwatch;
		fontColorSwatchRow.Children.Add(fontColorSwatchBorder);
		//selectFontColorButton
		selectFontColorButton.Text = "Select Font Color";
		selectFontColorButton.SetBinding(Button.CommandProperty, new Binding("SelectFontColorCommand"));
		selectFontColorButton.Style = buttonStyle;
		selectFontColorButton.VerticalOptions = LayoutOptions.Center;
		fontColorSwatchRow.Children.Add(selectFontColorButton);
		optionsGrid.Children.Add(fontColorSwatchRow);
		//fontColorAnyBorder
		Grid.SetRow(fontColorAnyBorder, 4);
		Grid.SetColumn(fontColorAnyBorder, 2);
		fontColorAnyBorder.BackgroundColor = Colors.Gray;
		fontColorAnyBorder.HorizontalOptions = LayoutOptions.Fill;
		fontColorAnyBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//fontColorAnyRadio
		fontColorAnyRadio.Content = "Any";
		fontColorAnyRadio.GroupName = "FontColorGroup";
		fontColorAnyRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindFontColor", BindingMode.TwoWay, anyConverter));
		fontColorAnyBorder.Content = fontColorAnyRadio;
		optionsGrid.Children.Add(fontColorAnyBorder);
		//fontColorYesBorder
		Grid.SetRow(fontColorYesBorder, 4);
		Grid.SetColumn(fontColorYesBorder, 3);
		fontColorYesBorder.BackgroundColor = Colors.Gray;
		fontColorYesBorder.HorizontalOptions = LayoutOptions.Fill;
		fontColorYesBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//fontColorYesRadio
		fontColorYesRadio.Content = "In Font Color";
		fontColorYesRadio.GroupName = "FontColorGroup";
		fontColorYesRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindFontColor", BindingMode.TwoWay, isConverter));
		fontColorYesBorder.Content = fontColorYesRadio;
		optionsGrid.Children.Add(fontColorYesBorder);
		//fontColorNoBorder
		Grid.SetRow(fontColorNoBorder, 4);
		Grid.SetColumn(fontColorNoBorder, 4);
		fontColorNoBorder.BackgroundColor = Colors.Gray;
		fontColorNoBorder.HorizontalOptions = LayoutOptions.Fill;
		fontColorNoBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//fontColorNoRadio
		fontColorNoRadio.Content = "Not In Font Color";
		fontColorNoRadio.GroupName = "FontColorGroup";
		fontColorNoRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindFontColor", BindingMode.TwoWay, isNotConverter));
		fontColorNoBorder.Content = fontColorNoRadio;
		optionsGrid.Children.Add(fontColorNoBorder);
		//highlightColorLabel
		Grid.SetRow(highlightColorLabel, 5);
		Grid.SetColumn(highlightColorLabel, 0);
		highlightColorLabel.Text = "Highlight Color:";
		optionsGrid.Children.Add(highlightColorLabel);
		//highlightColorSwatchRow
		Grid.SetRow(highlightColorSwatchRow, 5);
		Grid.SetColumn(highlightColorSwatchRow, 1);
		highlightColorSwatchRow.Spacing = 5d;
		highlightColorSwatchRow.VerticalOptions = LayoutOptions.Center;
		//highlightColorSwatchBorder
		highlightColorSwatchBorder.Stroke = Brush.White;
		highlightColorSwatchBorder.StrokeThickness = 1d;
		highlightColorSwatchBorder.Padding = new Microsoft.Maui.Thickness(1d);
		highlightColorSwatchBorder.HorizontalOptions = LayoutOptions.Start;
		highlightColorSwatchBorder.VerticalOptions = LayoutOptions.Center;

		//highlightColorSwatch
		highlightColorSwatch.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ParameterToEdit.ActualFindHighlightColor"));
		highlightColorSwatch.WidthRequest = 10d;
		highlightColorSwatch.HeightRequest = 20d;
		highlightColorSwatchBorder.Content = highlightColorSwatch;
		highlightColorSwatchRow.Children.Add(highlightColorSwatchBorder);
		//selectHighlightColorButton
		selectHighlightColorButton.Text = "Select Highlight Color";
		selectHighlightColorButton.SetBinding(Button.CommandProperty, new Binding("SelectHighlightColorCommand"));
		selectHighlightColorButton.Style = buttonStyle;
		selectHighlightColorButton.VerticalOptions = LayoutOptions.Center;
		highlightColorSwatchRow.Children.Add(selectHighlightColorButton);
		optionsGrid.Children.Add(highlightColorSwatchRow);
		//highlightColorAnyBorder
		Grid.SetRow(highlightColorAnyBorder, 5);
		Grid.SetColumn(highlightColorAnyBorder, 2);
		highlightColorAnyBorder.BackgroundColor = Colors.Gray;
		highlightColorAnyBorder.HorizontalOptions = LayoutOptions.Fill;
		highlightColorAnyBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//highlightColorAnyRadio
		highlightColorAnyRadio.Content = "Any";
		highlightColorAnyRadio.GroupName = "HighlightColorGroup";
		highlightColorAnyRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindHighlightColor", BindingMode.TwoWay, anyConverter));
		highlightColorAnyBorder.Content = highlightColorAnyRadio;
		optionsGrid.Children.Add(highlightColorAnyBorder);
		//highlightColorYesBorder
		Grid.SetRow(highlightColorYesBorder, 5);
		Grid.SetColumn(highlightColorYesBorder, 3);
		highlightColorYesBorder.BackgroundColor = Colors.Gray;
		highlightColorYesBorder.HorizontalOptions = LayoutOptions.Fill;
		highlightColorYesBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//highlightColorYesRadio
		highlightColorYesRadio.Content = "In Highlight Color";
		highlightColorYesRadio.GroupName = "HighlightColorGroup";
		highlightColorYesRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindHighlightColor", BindingMode.TwoWay, isConverter));
		highlightColorYesBorder.Content = highlightColorYesRadio;
		optionsGrid.Children.Add(highlightColorYesBorder);
		//highlightColorNoBorder
		Grid.SetRow(highlightColorNoBorder, 5);
		Grid.SetColumn(highlightColorNoBorder, 4);
		highlightColorNoBorder.BackgroundColor = Colors.Gray;
		highlightColorNoBorder.HorizontalOptions = LayoutOptions.Fill;
		highlightColorNoBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//highlightColorNoRadio
		highlightColorNoRadio.Content = "Not In Highlight Color";
		highlightColorNoRadio.GroupName = "HighlightColorGroup";
		highlightColorNoRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindHighlightColor", BindingMode.TwoWay, isNotConverter));
		highlightColorNoBorder.Content = highlightColorNoRadio;
		optionsGrid.Children.Add(highlightColorNoBorder);
		//styleLabel
		Grid.SetRow(styleLabel, 6);
		Grid.SetColumn(styleLabel, 0);
		styleLabel.Text = "Style:";
		optionsGrid.Children.Add(styleLabel);
		//StylePicker
		Grid.SetRow(StylePicker, 6);
		Grid.SetColumn(StylePicker, 1);
		StylePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("CommonStyleNames"));
		StylePicker.SetBinding(Picker.SelectedItemProperty, new Binding("ParameterToEdit.ActualFindStyleName", BindingMode.TwoWay));
		StylePicker.Margin = new Microsoft.Maui.Thickness(10d, 0d, 0d, 0d);
		StylePicker.WidthRequest = 150d;
		StylePicker.HorizontalOptions = LayoutOptions.Start;
		StylePicker.VerticalOptions = LayoutOptions.Center;
		StylePicker.BackgroundColor = Colors.White;
		StylePicker.TextColor = Colors.Black;
		optionsGrid.Children.Add(StylePicker);
		//styleAnyBorder
		Grid.SetRow(styleAnyBorder, 6);
		Grid.SetColumn(styleAnyBorder, 2);
		styleAnyBorder.BackgroundColor = Colors.Gray;
		styleAnyBorder.HorizontalOptions = LayoutOptions.Fill;
		styleAnyBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//styleAnyRadio
		styleAnyRadio.Content = "Any";
		styleAnyRadio.GroupName = "StyleGroup";
		styleAnyRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindStyle", BindingMode.TwoWay, anyConverter));
		styleAnyBorder.Content = styleAnyRadio;
		optionsGrid.Children.Add(styleAnyBorder);
		//styleYesBorder
		Grid.SetRow(styleYesBorder, 6);
		Grid.SetColumn(styleYesBorder, 3);
		styleYesBorder.BackgroundColor = Colors.Gray;
		styleYesBorder.HorizontalOptions = LayoutOptions.Fill;
		styleYesBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//styleYesRadio
		styleYesRadio.Content = "In Style";
		styleYesRadio.GroupName = "StyleGroup";
		styleYesRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindStyle", BindingMode.TwoWay, isConverter));
		styleYesBorder.Content = styleYesRadio;
		optionsGrid.Children.Add(styleYesBorder);
		//styleNoBorder
		Grid.SetRow(styleNoBorder, 6);
		Grid.SetColumn(styleNoBorder, 4);
		styleNoBorder.BackgroundColor = Colors.Gray;
		styleNoBorder.HorizontalOptions = LayoutOptions.Fill;
		styleNoBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//styleNoRadio
		styleNoRadio.Content = "Not In Style";
		styleNoRadio.GroupName = "StyleGroup";
		styleNoRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindStyle", BindingMode.TwoWay, isNotConverter));
		styleNoBorder.Content = styleNoRadio;
		optionsGrid.Children.Add(styleNoBorder);
		//vertAlignLabel
		Grid.SetRow(vertAlignLabel, 7);
		Grid.SetColumn(vertAlignLabel, 0);
		vertAlignLabel.Text = "Superscript:";
		optionsGrid.Children.Add(vertAlignLabel);
		//vertAlignAnyBorder
		Grid.SetRow(vertAlignAnyBorder, 7);
		Grid.SetColumn(vertAlignAnyBorder, 2);
		vertAlignAnyBorder.BackgroundColor = Colors.Gray;
		vertAlignAnyBorder.HorizontalOptions = LayoutOptions.Fill;
		vertAlignAnyBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//vertAlignAnyRadio
		vertAlignAnyRadio.Content = "Any";
		vertAlignAnyRadio.GroupName = "VertAlignGroup";
		vertAlignAnyRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindSuperOrSubscript", BindingMode.TwoWay, anyConverter));
		vertAlignAnyBorder.Content = vertAlignAnyRadio;
		optionsGrid.Children.Add(vertAlignAnyBorder);
		//vertAlignYesBorder
		Grid.SetRow(vertAlignYesBorder, 7);
		Grid.SetColumn(vertAlignYesBorder, 3);
		vertAlignYesBorder.BackgroundColor = Colors.Gray;
		vertAlignYesBorder.HorizontalOptions = LayoutOptions.Fill;
		vertAlignYesBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//vertAlignYesRadio
		vertAlignYesRadio.Content = "Superscript";
		vertAlignYesRadio.GroupName = "VertAlignGroup";
		vertAlignYesRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindSuperOrSubscript", BindingMode.TwoWay, isConverter));
		vertAlignYesBorder.Content = vertAlignYesRadio;
		optionsGrid.Children.Add(vertAlignYesBorder);
		//vertAlignNoBorder
		Grid.SetRow(vertAlignNoBorder, 7);
		Grid.SetColumn(vertAlignNoBorder, 4);
		vertAlignNoBorder.BackgroundColor = Colors.Gray;
		vertAlignNoBorder.HorizontalOptions = LayoutOptions.Fill;
		vertAlignNoBorder.Padding = new Microsoft.Maui.Thickness(5d, 2d);
		//vertAlignNoRadio
		vertAlignNoRadio.Content = "Not Superscript";
		vertAlignNoRadio.GroupName = "VertAlignGroup";
		vertAlignNoRadio.SetBinding(RadioButton.IsCheckedProperty, new Binding("ParameterToEdit.FindSuperOrSubscript", BindingMode.TwoWay, isNotConverter));
		vertAlignNoBorder.Content = vertAlignNoRadio;
		optionsGrid.Children.Add(vertAlignNoBorder);
		contentScrollView.Content = optionsGrid;
		grid.Children.Add(contentScrollView);
		SetValue(ContentPage.ContentProperty, grid);
	}
}

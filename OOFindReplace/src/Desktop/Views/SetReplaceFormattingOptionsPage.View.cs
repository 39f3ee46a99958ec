/*
 * Builds the formatting-options page in code, binding each three-way radio row through converters
 * to ParameterToEdit properties.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using OOFindReplace.Desktop.Converters;

namespace OOFindReplace.Desktop.Views;

/// <summary>   A set replace formatting options page. </summary>
public partial class SetReplaceFormattingOptionsPage : ContentPage
{
	/// <summary>
	/// Creates StylePicker and registers it under that name in the page's name scope, so the page
	/// must call this before using StylePicker.
	/// </summary>
	[MemberNotNull("StylePicker")]
	private void InitializeComponent()
	{
		var anyConverter = new FormattingTriStateToBooleanConverter { TargetState = "Any" };
		var isConverter = new FormattingTriStateToBooleanConverter { TargetState = "Is" };
		var isNotConverter = new FormattingTriStateToBooleanConverter { TargetState = "IsNot" };
		var isNotAnyConverter = new IsNotAnyStateConverter();
		var isStateVisibleConverter = new IsStateToVisibilityConverter();

		var commonStates = new VisualStateGroup { Name = "CommonStates" };
		commonStates.States.Add(new VisualState { Name = "Normal" });
		var pointerOver = new VisualState { Name = "PointerOver" };
		pointerOver.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.LightGray });
		commonStates.States.Add(pointerOver);
		var pressed = new VisualState { Name = "Pressed" };
		pressed.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.DarkGray });
		commonStates.States.Add(pressed);
		var disabled = new VisualState { Name = "Disabled" };
		disabled.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });
		commonStates.States.Add(disabled);

		var actionButtonStyle = new Style(typeof(Button));
		actionButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Gray });
		actionButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Colors.White });
		actionButtonStyle.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Colors.DarkGray });
		actionButtonStyle.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 1d });
		actionButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 5 });
		actionButtonStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(10, 5) });
		actionButtonStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { commonStates } });

		Resources = new ResourceDictionary
		{
			{ "AnyConverter", anyConverter },
			{ "IsConverter", isConverter },
			{ "IsNotConverter", isNotConverter },
			{ "IsNotAnyConverter", isNotAnyConverter },
			{ "IsStateVisibleConverter", isStateVisibleConverter },
			{ "ActionButtonStyle", actionButtonStyle },
		};

		Title = "Set Replace Formatting Options";
		BackgroundColor = Colors.Black;

		static void Place(BindableObject view, int row, int column)
		{
			Grid.SetRow(view, row);
			Grid.SetColumn(view, column);
		}

		var mainGrid = new Grid
		{
			RowDefinitions = new RowDefinitionCollection(
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Star)),
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Star)),
			Padding = new Thickness(10),
			RowSpacing = 5,
			ColumnSpacing = 10,
		};

		var titleLabel = new Label
		{
			Text = "Set Replace Text Formatting",
			FontSize = 24,
			TextColor = Colors.White,
			HorizontalOptions = LayoutOptions.Center,
			Margin = new Thickness(0, 0, 0, 10),
		};
		Place(titleLabel, 0, 0);
		Grid.SetColumnSpan(titleLabel, 2);
		mainGrid.Children.Add(titleLabel);

		var helpButton = new Button
		{
			Text = "❓",
			WidthRequest = 40,
			Style = actionButtonStyle,
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.Center,
		};
		Place(helpButton, 0, 1);
		ToolTipProperties.SetText(helpButton, "Help");
		helpButton.Clicked += OnHelpClicked;
		mainGrid.Children.Add(helpButton);

		var closeButton = new Button
		{
			Text = "Close Window",
			Style = actionButtonStyle,
			HorizontalOptions = LayoutOptions.End,
			Margin = new Thickness(0, 0, 50, 0),
			VerticalOptions = LayoutOptions.Center,
		};
		Place(closeButton, 0, 1);
		closeButton.SetBinding(Button.CommandProperty, new Binding("CloseWindowCommand"));
		mainGrid.Children.Add(closeButton);

		var instructionsCaption = new Label
		{
			Text = "Instructions:",
			TextColor = Colors.White,
			VerticalOptions = LayoutOptions.Start,
		};
		Place(instructionsCaption, 1, 0);
		mainGrid.Children.Add(instructionsCaption);

		var instructionsLabel = new Label
		{
			TextColor = Colors.White,
			VerticalOptions = LayoutOptions.Start,
			LineBreakMode = LineBreakMode.WordWrap,
			Text = "In this screen set special formatting options to apply AFTER the text replacement is made. Leaving the default setting (Leave as is) means the formatting will not be modified. For example, if you want to add italics to text AFTER replacement, set the radio button to \"Apply Italics\".",
		};
		Place(instructionsLabel, 1, 1);
		mainGrid.Children.Add(instructionsLabel);

		var textToReplaceCaption = new Label
		{
			Text = "Text to replace:",
			TextColor = Colors.White,
			VerticalOptions = LayoutOptions.Center,
		};
		Place(textToReplaceCaption, 2, 0);
		mainGrid.Children.Add(textToReplaceCaption);

		var previewGrid = new Grid();
		Place(previewGrid, 2, 1);

		var previewEntry = new Entry
		{
			IsEnabled = true,
			VerticalOptions = LayoutOptions.Center,
		};
		previewEntry.SetBinding(Entry.TextProperty, new Binding("ParameterToEdit.TextToReplace"));
		previewEntry.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ParameterToEdit.ActualReplaceHighlightColor"));
		previewEntry.SetBinding(Entry.TextColorProperty, new Binding("ParameterToEdit.ActualReplaceFontColor"));
		previewEntry.SetBinding(Entry.FontAttributesProperty, new Binding("ParameterToEdit.CalculatedReplaceFontAttributes"));
		previewGrid.Children.Add(previewEntry);

		var underlineLine = new BoxView
		{
			HeightRequest = 2,
			BackgroundColor = Colors.Green,
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.End,
		};
		underlineLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("ParameterToEdit.ReplaceUnderline", converter: isStateVisibleConverter));
		previewGrid.Children.Add(underlineLine);

		var strikeThruLine = new BoxView
		{
			HeightRequest = 1,
			BackgroundColor = Colors.Red,
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(0),
		};
		strikeThruLine.SetBinding(VisualElement.IsVisibleProperty, new Binding("ParameterToEdit.ReplaceStrikeThru", converter: isStateVisibleConverter));
		previewGrid.Children.Add(strikeThruLine);

		mainGrid.Children.Add(previewGrid);

		var scrollView = new ScrollView();
		Place(scrollView, 3, 0);
		Grid.SetColumnSpan(scrollView, 2);

		var optionsGrid = new Grid
		{
			RowDefinitions = new RowDefinitionCollection(
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto)),
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto)),
			RowSpacing = 10,
			ColumnSpacing = 10,
		};

		var radioButtonStyle = new Style(typeof(RadioButton));
		radioButtonStyle.Setters.Add(new Setter { Property = RadioButton.TextColorProperty, Value = Colors.White });
		radioButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
		optionsGrid.Resources.Add(radioButtonStyle);

		var labelStyle = new Style(typeof(Label));
		labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.White });
		labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
		optionsGrid.Resources.Add(labelStyle);

		void AddCaption(int row, string text)
		{
			var caption = new Label { Text = text };
			Place(caption, row, 0);
			optionsGrid.Children.Add(caption);
		}

		void AddOption(int row, int column, string text, string groupName, string path, IValueConverter converter)
		{
			var radioButton = new RadioButton { Content = text, GroupName = groupName };
			radioButton.SetBinding(RadioButton.IsCheckedProperty, new Binding(path, BindingMode.TwoWay, converter));
			var border = new Border
			{
				BackgroundColor = Colors.Gray,
				HorizontalOptions = LayoutOptions.Fill,
				Padding = new Thickness(5, 2),
				Content = radioButton,
			};
			Place(border, row, column);
			optionsGrid.Children.Add(border);
		}

		void AddOptions(int row, string groupName, string path, string applyText, string removeText)
		{
			AddOption(row, 2, "Leave as is", groupName, path, anyConverter);
			AddOption(row, 3, applyText, groupName, path, isConverter);
			AddOption(row, 4, removeText, groupName, path, isNotConverter);
		}

		void AddColorSelector(int row, string colorPath, string buttonText, string commandPath)
		{
			var selectorLayout = new HorizontalStackLayout
			{
				Spacing = 5,
				VerticalOptions = LayoutOptions.Center,
			};
			Place(selectorLayout, row, 1);

			var swatch = new BoxView { WidthRequest = 10, HeightRequest = 20 };
			swatch.SetBinding(VisualElement.BackgroundColorProperty, new Binding(colorPath));
			var swatchBorder = new Border
			{
				Stroke = Brush.White,
				StrokeThickness = 1,
				Padding = new Thickness(1),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Content = swatch,
			};
			selectorLayout.Children.Add(swatchBorder);

			var selectButton = new Button
			{
				Text = buttonText,
				Style = actionButtonStyle,
				VerticalOptions = LayoutOptions.Center,
			};
			selectButton.SetBinding(Button.CommandProperty, new Binding(commandPath));
			selectorLayout.Children.Add(selectButton);

			optionsGrid.Children.Add(selectorLayout);
		}

		AddCaption(0, "Italics:");
		AddOptions(0, "ItalicsGroup", "ParameterToEdit.ReplaceItalics", "Apply Italics", "Remove Italics");

		AddCaption(1, "Underline:");
		AddOptions(1, "UnderlineGroup", "ParameterToEdit.ReplaceUnderline", "Apply Underline", "Remove Underline");

		AddCaption(2, "Bold:");
		AddOptions(2, "BoldGroup", "ParameterToEdit.ReplaceBold", "Apply Bold", "Remove Bold");

		AddCaption(3, "Strike Thru:");
		AddOptions(3, "StrikeThruGroup", "ParameterToEdit.ReplaceStrikeThru", "Apply Strike Thru", "Remove Strike Thru");

		AddCaption(4, "Font Color:");
		AddColorSelector(4, "ParameterToEdit.ActualReplaceFontColor", "Select Font Color", "SelectReplaceFontColorCommand");
		AddOptions(4, "FontColorGroup", "ParameterToEdit.ReplaceFontColor", "Apply Font Color", "Remove Font Color");

		AddCaption(5, "Highlight Color:");
		AddColorSelector(5, "ParameterToEdit.ActualReplaceHighlightColor", "Select Highlight Color", "SelectReplaceHighlightColorCommand");
		AddOptions(5, "HighlightColorGroup", "ParameterToEdit.ReplaceHighlightColor", "Apply Highlight Color", "Remove Highlight Color");

		AddCaption(6, "Style:");
		StylePicker = new Picker
		{
			Margin = new Thickness(10, 0, 0, 0),
			WidthRequest = 150,
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.Center,
			BackgroundColor = Colors.White,
			TextColor = Colors.Black,
		};
		INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
		NameScope.SetNameScope(this, nameScope);
		nameScope.RegisterName("StylePicker", StylePicker);
		if (StylePicker.StyleId == null)
		{
			StylePicker.StyleId = "StylePicker";
		}
		Place(StylePicker, 6, 1);
		StylePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("CommonStyleNames"));
		StylePicker.SetBinding(Picker.SelectedItemProperty, new Binding("ParameterToEdit.ActualReplaceStyleName", BindingMode.TwoWay));
		optionsGrid.Children.Add(StylePicker);
		AddOptions(6, "StyleGroup", "ParameterToEdit.ReplaceStyle", "Apply Style", "Remove Style");

		AddCaption(7, "Superscript:");
		AddOptions(7, "VertAlignGroup", "ParameterToEdit.ReplaceSuperOrSubscript", "Apply Superscript", "Remove Superscript");

		scrollView.Content = optionsGrid;
		mainGrid.Children.Add(scrollView);

		Content = mainGrid;
	}
}

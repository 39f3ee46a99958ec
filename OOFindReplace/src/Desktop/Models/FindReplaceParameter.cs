/*
 * Holds one find/replace pair for the desktop UI: both texts, the document parts to search, match
 * options and FormattingTriState conditions per side, raising PropertyChanged for binding. Setters
 * cascade through private helpers: text, regex mode and highlight changes recompute the entry
 * background (green for a valid pattern, pink for an invalid one, else the highlight color or
 * white), and regex mode also swaps the placeholder. Each style state and its style name keep each
 * other consistent, with a flag guarding the replace pair. Some setters post follow-up work via
 * MainThread.BeginInvokeOnMainThread, so it lands after the setter returns.
 */
using Microsoft.Maui.Graphics;
using OOFindReplace.Desktop.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;


namespace OOFindReplace.Desktop.Models;
public class FindReplaceParameter : INotifyPropertyChanged
{
    /// <summary>
    /// Public sentinel meaning no particular style; the style setters compare names against this
    /// exact string to decide whether a style is chosen, and reset names to it.
    /// </summary>
    public const string DefaultStylePlaceholder = "-- Any Style --";

    /// <summary>
    /// Backgrounds picked by the two update helpers: green in regex mode with a valid pattern, pink
    /// for an invalid one, white when no highlight condition applies.
    /// </summary>
    private static readonly Color RegexModeColor = Colors.LightGreen;
    private static readonly Color RegexErrorColor = Colors.Pink;
    private static readonly Color DefaultEntryBackgroundColor = Colors.White;

    /// <summary>
    /// Placeholders swapped by the regex-mode setters; both sides share the regex prompt.
    /// </summary>
    private const string DefaultFindPlaceholder = "Enter Text To Find";
    private const string DefaultReplacePlaceholder = "Enter Text To Replace";
    private const string RegexPlaceholder = "Enter Regular Expression";

    private bool _wholeWord;
    private bool _entireCell;
    private bool _excelFormula;
    private bool _fileName;
    private bool _followCase;
    private bool _isFindRegexMode;
    private bool _isReplaceRegexMode;
    private Color _findEntryBackgroundColor;
    private Color _replaceEntryBackgroundColor;
    private string _findEntryPlaceholder;
    private string _replaceEntryPlaceholder;
    /// <summary>
    /// Formatting conditions start at the enum's default value.
    /// </summary>
    private FormattingTriState _findItalics;
    private FormattingTriState _findUnderline;
    private FormattingTriState _findBold;
    private FormattingTriState _findStrikeThru;
    private FormattingTriState _findFontColor;
    private FormattingTriState _findHighlightColor;
    private FormattingTriState _findStyle;
    private FormattingTriState _findSuperOrSubscript;

    private FormattingTriState _replaceItalics;
    private FormattingTriState _replaceUnderline;
    private FormattingTriState _replaceBold;
    private FormattingTriState _replaceStrikeThru;
    private FormattingTriState _replaceFontColor;
    private FormattingTriState _replaceHighlightColor;
    private FormattingTriState _replaceStyle;
    private FormattingTriState _replaceSuperOrSubscript;

    /// <summary>
    /// Texts start empty rather than null, which IsValidRegex treats as valid.
    /// </summary>
    private string _textToFind = string.Empty;
    private string _textToReplace = string.Empty;
    /// <summary>
    /// All search scopes and IgnoreCase start switched on.
    /// </summary>
    private bool _searchBody = true;
    private bool _searchHeader = true;
    private bool _searchFooter = true;
    private bool _searchNotes = true;
    private bool _searchHyperlinks = true;
    private bool _ignoreCase = true;
    private bool _searchEndNote = true;
    /// <summary>
    /// These starting values match what the setters restore when a condition goes back to Any:
    /// black font, white highlight, and the placeholder style name.
    /// </summary>
    private Color _actualFindFontColor = Colors.Black;
    private Color _actualFindHighlightColor = Colors.White;
    private string _actualFindStyleName = DefaultStylePlaceholder;
    private Color _actualReplaceFontColor = Colors.Black;
    private Color _actualReplaceHighlightColor = Colors.White;
    private string _actualReplaceStyleName = DefaultStylePlaceholder;
    /// <summary>
    /// Set only while ReplaceStyle clears the replace style name, so the name setter skips its own
    /// state logic during that call.
    /// </summary>
    private bool _isUpdatingFromReplaceStyle;

    /// <summary>
    /// Placeholders go straight to the fields since nothing can be subscribed yet; the two updates
    /// then give both background properties an initial value instead of null.
    /// </summary>
    public FindReplaceParameter()
    {
        _findEntryPlaceholder = DefaultFindPlaceholder;
        _replaceEntryPlaceholder = DefaultReplacePlaceholder;
        UpdateFindBackgroundColor();
        UpdateReplaceBackgroundColor();
    }

    public string TextToFind
    {
        get => _textToFind;
        set
        {
            // SetProperty returns true only for a real change, so the pattern is revalidated once
            // per edit; e.g. typing "a(" in regex mode turns the entry pink and adding ")" turns
            // it green again.
            if (SetProperty(ref _textToFind, value))
            {
                UpdateFindBackgroundColor();
            }
        }
    }

    public string TextToReplace
    {
        get => _textToReplace;
        set
        {
            if (SetProperty(ref _textToReplace, value))
            {
                UpdateReplaceBackgroundColor();
            }
        }
    }

    public bool SearchBody
    {
        get => _searchBody;
        set => SetProperty(ref _searchBody, value);
    }

    public bool SearchHeader
    {
        get => _searchHeader;
        set => SetProperty(ref _searchHeader, value);
    }

    public bool SearchFooter
    {
        get => _searchFooter;
        set => SetProperty(ref _searchFooter, value);
    }

    public bool SearchNotes
    {
        get => _searchNotes;
        set => SetProperty(ref _searchNotes, value);
    }

    public bool SearchHyperlinks
    {
        get => _searchHyperlinks;
        set => SetProperty(ref _searchHyperlinks, value);
    }

    public bool IgnoreCase
    {
        get => _ignoreCase;
        set => SetProperty(ref _ignoreCase, value);
    }

    public bool SearchEndNote
    {
        get => _searchEndNote;
        set => SetProperty(ref _searchEndNote, value);
    }

    public bool WholeWord
    {
        get => _wholeWord;
        set => SetProperty(ref _wholeWord, value);
    }

    public bool EntireCell
    {
        get => _entireCell;
        set => SetProperty(ref _entireCell, value);
    }

    public bool ExcelFormula
    {
        get => _excelFormula;
        set => SetProperty(ref _excelFormula, value);
    }

    public bool FileName
    {
        get => _fileName;
        set => SetProperty(ref _fileName, value);
    }

    public bool FollowCase
    {
        get => _followCase;
        set => SetProperty(ref _followCase, value);
    }

    public bool IsFindRegexMode
    {
        get => _isFindRegexMode;
        set
        {
            // Regex mode changes both what the entry prompts for and how its background is chosen,
            // so both are refreshed only when the flag actually flips.
            if (SetProperty(ref _isFindRegexMode, value))
            {
                FindEntryPlaceholder = value ? RegexPlaceholder : DefaultFindPlaceholder;
                UpdateFindBackgroundColor();
            }
        }
    }

    public bool IsReplaceRegexMode
    {
        get => _isReplaceRegexMode;
        set
        {
            if (SetProperty(ref _isReplaceRegexMode, value))
            {
                ReplaceEntryPlaceholder = value ? RegexPlaceholder : DefaultReplacePlaceholder;
                UpdateReplaceBackgroundColor();
            }
        }
    }

    /// <summary>
    /// Private setters: only the update helpers assign these, and SetProperty raises the change
    /// under this property's name through CallerMemberName.
    /// </summary>
    public Color FindEntryBackgroundColor
    {
        get => _findEntryBackgroundColor;
        private set => SetProperty(ref _findEntryBackgroundColor, value);
    }

    public Color ReplaceEntryBackgroundColor
    {
        get => _replaceEntryBackgroundColor;
        private set => SetProperty(ref _replaceEntryBackgroundColor, value);
    }

    /// <summary>
    /// Assigned by the constructor and by the regex-mode setter only.
    /// </summary>
    public string FindEntryPlaceholder
    {
        get => _findEntryPlaceholder;
        private set => SetProperty(ref _findEntryPlaceholder, value);
    }

    public string ReplaceEntryPlaceholder
    {
        get => _replaceEntryPlaceholder;
        private set => SetProperty(ref _replaceEntryPlaceholder, value);
    }

    /// <summary>
    /// CalculatedFontAttributes has no setter or backing field, so its change is raised here by
    /// hand; FindBold does the same.
    /// </summary>
    public FormattingTriState FindItalics
    {
        get => _findItalics;
        set
        {
            if (SetProperty(ref _findItalics, value))
            {
                OnPropertyChanged(nameof(CalculatedFontAttributes));
            }
        }
    }

    public FormattingTriState FindUnderline
    {
        get => _findUnderline;
        // Unlike the other setters, the field changes at once but PropertyChanged is posted to the
        // main thread, so listeners hear of it only after the setter returns; an equal value
        // raises nothing.
        set { if (_findUnderline != value) { _findUnderline = value; MainThread.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(FindUnderline))); } }
    }

    public FormattingTriState FindBold
    {
        get => _findBold;
        set
        {
            if (SetProperty(ref _findBold, value))
            {
                OnPropertyChanged(nameof(CalculatedFontAttributes));
            }
        }
    }

    public FormattingTriState FindStrikeThru
    {
        get => _findStrikeThru;
        set => SetProperty(ref _findStrikeThru, value);
    }

    public FormattingTriState FindFontColor
    {
        get => _findFontColor;
        set
        {
            // Only a switch to Any resets the chosen color to black, and that reset is posted, so
            // ActualFindFontColor still holds the old color when this setter returns; e.g. Is to
            // Any raises FindFontColor now and ActualFindFontColor later.
            if (SetProperty(ref _findFontColor, value) && value == FormattingTriState.Any)
            {
                MainThread.BeginInvokeOnMainThread(() => ActualFindFontColor = Colors.Black);
            }
        }
    }

    public Color ActualFindFontColor
    {
        get => _actualFindFontColor;
        set => SetProperty(ref _actualFindFontColor, value);
    }

    public FormattingTriState FindHighlightColor
    {
        get => _findHighlightColor;
        set
        {
            // The background depends on this state: Is and IsNot show ActualFindHighlightColor,
            // other states show white, unless regex mode overrides both.
            if (SetProperty(ref _findHighlightColor, value))
            {
                UpdateFindBackgroundColor();

                if (value == FormattingTriState.Any)
                {
                    // When the posted reset to white runs, the ActualFindHighlightColor setter
                    // recomputes the background again.
                    MainThread.BeginInvokeOnMainThread(() => ActualFindHighlightColor = Colors.White);
                }
            }
        }
    }

    public Color ActualFindHighlightColor
    {
        get => _actualFindHighlightColor;
        set
        {
            // Recomputes so the entry previews the chosen highlight while the state is Is or
            // IsNot.
            if (SetProperty(ref _actualFindHighlightColor, value))
            {
                UpdateFindBackgroundColor();
            }
        }
    }

    public FormattingTriState FindStyle
    {
        get => _findStyle;
        set
        {
            if (SetProperty(ref _findStyle, value))
            {
                // Any and IsNot drop the chosen name; the name setter then sees the placeholder
                // with the state already Any or IsNot and changes nothing further, which ends the
                // recursion.
                if ((value == FormattingTriState.Any || value == FormattingTriState.IsNot)
                    && ActualFindStyleName != DefaultStylePlaceholder)
                {
                    ActualFindStyleName = DefaultStylePlaceholder;
                }
            }
        }
    }

    public string ActualFindStyleName
    {
        get => _actualFindStyleName;
        set
        {
            if (SetProperty(ref _actualFindStyleName, value))
            {
                // Picking a real style name switches the state to Is but keeps IsNot; e.g. state
                // Any plus name "Title" gives Is. Going back to the placeholder sets Any unless
                // the state is Is or IsNot, which are kept.
                if (value != DefaultStylePlaceholder)
                {
                    if (FindStyle != FormattingTriState.IsNot)
                    {
                        // The FindStyle setter leaves the name alone for Is, so this nested call
                        // does not loop back.
                        FindStyle = FormattingTriState.Is;
                    }
                }
                else if (FindStyle != FormattingTriState.Is && FindStyle != FormattingTriState.IsNot)
                {
                    FindStyle = FormattingTriState.Any;
                }
            }
        }
    }

    public FormattingTriState FindSuperOrSubscript
    {
        get => _findSuperOrSubscript;
        set => SetProperty(ref _findSuperOrSubscript, value);
    }

    /// <summary>
    /// Replace-side properties mirror the find side, notifying CalculatedReplaceFontAttributes
    /// instead.
    /// </summary>
    public FormattingTriState ReplaceItalics
    {
        get => _replaceItalics;
        set
        {
            if (SetProperty(ref _replaceItalics, value))
            {
                OnPropertyChanged(nameof(CalculatedReplaceFontAttributes));
            }
        }
    }

    public FormattingTriState ReplaceUnderline
    {
        get => _replaceUnderline;
        // Raises synchronously through SetProperty, unlike FindUnderline.
        set => SetProperty(ref _replaceUnderline, value);
    }

    public FormattingTriState ReplaceBold
    {
        get => _replaceBold;
        set
        {
            if (SetProperty(ref _replaceBold, value))
            {
                OnPropertyChanged(nameof(CalculatedReplaceFontAttributes));
            }
        }
    }

    public FormattingTriState ReplaceStrikeThru
    {
        get => _replaceStrikeThru;
        set => SetProperty(ref _replaceStrikeThru, value);
    }

    public FormattingTriState ReplaceFontColor
    {
        get => _replaceFontColor;
        set
        {
            if (SetProperty(ref _replaceFontColor, value) && value == FormattingTriState.Any)
            {
                // Same posted reset to black as FindFontColor, so the old color remains until the
                // main thread runs it.
                MainThread.BeginInvokeOnMainThread(() => ActualReplaceFontColor = Colors.Black);
            }
        }
    }

    public Color ActualReplaceFontColor
    {
        get => _actualReplaceFontColor;
        set => SetProperty(ref _actualReplaceFontColor, value);
    }

    public FormattingTriState ReplaceHighlightColor
    {
        get => _replaceHighlightColor;
        set
        {
            if (SetProperty(ref _replaceHighlightColor, value))
            {
                UpdateReplaceBackgroundColor();

                if (value == FormattingTriState.Any)
                {
                    // Same posted reset to white as the find side; the ActualReplaceHighlightColor
                    // setter then recomputes the background.
                    MainThread.BeginInvokeOnMainThread(() => ActualReplaceHighlightColor = Colors.White);
                }
            }
        }
    }

    public Color ActualReplaceHighlightColor
    {
        get => _actualReplaceHighlightColor;
        set
        {
            if (SetProperty(ref _actualReplaceHighlightColor, value))
            {
                UpdateReplaceBackgroundColor();
            }
        }
    }

    public FormattingTriState ReplaceStyle
    {
        get => _replaceStyle;
        set
        {
            if (SetProperty(ref _replaceStyle, value))
            {
                if ((value == FormattingTriState.Any || value == FormattingTriState.IsNot)
                    && ActualReplaceStyleName != DefaultStylePlaceholder)
                {
                    // The flag makes the nested name setter return right after raising its
                    // notification, so it does not re-evaluate ReplaceStyle while this setter is
                    // still running.
                    _isUpdatingFromReplaceStyle = true;
                    ActualReplaceStyleName = DefaultStylePlaceholder;
                    _isUpdatingFromReplaceStyle = false;
                }
            }
        }
    }

    public string ActualReplaceStyleName
    {
        get => _actualReplaceStyleName;
        set
        {
            if (SetProperty(ref _actualReplaceStyleName, value))
            {
                // During that reset only the notification is wanted; the state logic below is
                // skipped.
                if (_isUpdatingFromReplaceStyle)
                    return;

                // Same rules as ActualFindStyleName: a real name gives Is unless IsNot is set, and
                // the placeholder gives Any unless the state is Is or IsNot.
                if (value != DefaultStylePlaceholder)
                {
                    if (ReplaceStyle != FormattingTriState.IsNot)
                    {
                        ReplaceStyle = FormattingTriState.Is;
                    }
                }
                else if (ReplaceStyle != FormattingTriState.Is && ReplaceStyle != FormattingTriState.IsNot)
                {
                    ReplaceStyle = FormattingTriState.Any;
                }
            }
        }
    }

    public FormattingTriState ReplaceSuperOrSubscript
    {
        get => _replaceSuperOrSubscript;
        set => SetProperty(ref _replaceSuperOrSubscript, value);
    }

    /// <summary>
    /// Only Is sets a flag, so IsNot and other states both render plain; e.g. bold Is with italics
    /// IsNot yields Bold only. Underline and strike-through are not part of it.
    /// </summary>
    public FontAttributes CalculatedFontAttributes
    {
        get
        {
            var attributes = FontAttributes.None;
            if (_findBold == FormattingTriState.Is)
                attributes |= FontAttributes.Bold;
            if (_findItalics == FormattingTriState.Is)
                attributes |= FontAttributes.Italic;
            return attributes;
        }
    }

    public FontAttributes CalculatedReplaceFontAttributes
    {
        get
        {
            var attributes = FontAttributes.None;
            if (_replaceBold == FormattingTriState.Is)
                attributes |= FontAttributes.Bold;
            if (_replaceItalics == FormattingTriState.Is)
                attributes |= FontAttributes.Italic;
            return attributes;
        }
    }

    /// <summary>
    /// Null or empty counts as valid, so an empty entry in regex mode shows green rather than pink.
    /// The pattern is tested by running it against an empty string: a malformed pattern throws
    /// ArgumentException while being parsed, which maps to false, and the match result itself is
    /// ignored.
    /// </summary>
    private bool IsValidRegex(string pattern)
    {
        if (string.IsNullOrEmpty(pattern))
            return true;

        try
        {
            Regex.IsMatch("", pattern);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private void UpdateFindBackgroundColor()
    {
        // Regex mode takes precedence over highlight: e.g. with regex mode on and
        // FindHighlightColor Is, the entry is green or pink, not the highlight color.
        if (IsFindRegexMode)
        {
            if (!IsValidRegex(TextToFind))
            {
                FindEntryBackgroundColor = RegexErrorColor;
            }
            else
            {
                FindEntryBackgroundColor = RegexModeColor;
            }
        }
        else
        {
            // Outside regex mode, Is and IsNot both preview ActualFindHighlightColor; e.g. IsNot
            // with yellow chosen shows yellow.
            if (FindHighlightColor != FormattingTriState.Is && FindHighlightColor != FormattingTriState.IsNot)
            {
                FindEntryBackgroundColor = DefaultEntryBackgroundColor;
            }
            else
            {
                FindEntryBackgroundColor = ActualFindHighlightColor;
            }
        }
    }

    private void UpdateReplaceBackgroundColor()
    {
        // Same precedence as the find side, applied to the replace text and highlight settings.
        if (IsReplaceRegexMode)
        {
            if (!IsValidRegex(TextToReplace))
            {
                ReplaceEntryBackgroundColor = RegexErrorColor;
            }
            else
            {
                ReplaceEntryBackgroundColor = RegexModeColor;
            }
        }
        else
        {
            if (ReplaceHighlightColor != FormattingTriState.Is && ReplaceHighlightColor != FormattingTriState.IsNot)
            {
                ReplaceEntryBackgroundColor = DefaultEntryBackgroundColor;
            }
            else
            {
                ReplaceEntryBackgroundColor = ActualReplaceHighlightColor;
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raised on whichever thread runs the setter, except where a setter posts to the main thread.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Uses the default equality comparer for T, so an equal value changes nothing and raises
    /// nothing; the bool lets setters run follow-up work only on a real change. The name defaults
    /// to the calling property, so it must be called from that property's setter to notify the
    /// right name.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}

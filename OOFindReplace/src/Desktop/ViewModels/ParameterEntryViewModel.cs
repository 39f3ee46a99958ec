/*
 * Holds an editable list of find/replace rows for one page. It fills the list once from saved app
 * state and writes it back on save, after checking any rows in regex mode. Commands add, delete
 * and clear rows, switch a row's regex modes, send a row to a formatting page through Shell
 * navigation, import rows from .xlsx or CSV templates and export them as CSV through a save
 * picker. Every command edits the shared Parameters list, and errors and results are reported
 * through the messaging service.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using OOFindReplace.Desktop.Messages;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.Views;

namespace OOFindReplace.Desktop.ViewModels;

/// <summary>
/// The list of text substitutions, one FindReplaceParameter per row, kept in
/// AppState.FindReplaceParameters. Rows are loaded once per page and saved by Save And Return.
/// </summary>
public partial class ParameterEntryViewModel : ObservableObject
{
    /// <summary>Columns A-L of a template, and of an exported CSV file.</summary>
    private static readonly string[] TemplateColumns =
    [
        "Text To Find", "Text To Replace", "Search Body", "Search Header", "Search Footer", "Search Hyperlinks",
        "Ignore Case", "Whole Word", "Entire Cell", "Excel Formula", "File Name", "Follow Case"
    ];

    private readonly AppStateService _appStateService;
    private readonly IFileSavePickerService _fileSavePickerService;
    private readonly IMessagingService _messagingService;
    /// <summary>
    /// Keeps the first load task so that later LoadAsync calls get the same task. It is never
    /// reset, so each instance loads at most once.
    /// </summary>
    private Task? _loading;

    public ObservableCollection<FindReplaceParameter> Parameters { get; } = new();

    public ParameterEntryViewModel(AppStateService appStateService, IFileSavePickerService fileSavePickerService,
        IMessagingService messagingService)
    {
        _appStateService = appStateService;
        _fileSavePickerService = fileSavePickerService;
        _messagingService = messagingService;
    }

    /// <summary>
    /// Takes the saved rows, or one empty row. Only the first call loads, so coming back from a
    /// formatting page keeps the rows being edited; a second caller waits for that load.
    /// </summary>
    public Task LoadAsync() => _loading ??= LoadRowsAsync();

    private async Task LoadRowsAsync()
    {
        // A null state gives no saved rows, which falls through to the single empty row below.
        var state = await _appStateService.LoadStateAsync();
        foreach (var parameter in state?.FindReplaceParameters ?? [])
            Parameters.Add(parameter);
        if (Parameters.Count == 0)
            Parameters.Add(new FindReplaceParameter());
    }

    [RelayCommand]
    private void AddParameter() => Parameters.Add(new FindReplaceParameter());

    /// <summary>The last row is cleared instead, so there is always one to type into.</summary>
    [RelayCommand]
    private void DeleteParameter(FindReplaceParameter parameter)
    {
        // A row that is not in the list (index -1) is ignored.
        var index = Parameters.IndexOf(parameter);
        if (index < 0)
            return;
        // With one row left, a fresh row replaces it, so the list never becomes empty.
        if (Parameters.Count == 1)
            Parameters[0] = new FindReplaceParameter();
        else
            Parameters.RemoveAt(index);
    }

    [RelayCommand]
    private void ClearAll()
    {
        // Clearing always leaves one empty row to type into.
        Parameters.Clear();
        Parameters.Add(new FindReplaceParameter());
    }

    [RelayCommand]
    private void ToggleFindRegex(FindReplaceParameter parameter) => parameter.IsFindRegexMode = !parameter.IsFindRegexMode;

    [RelayCommand]
    private void ToggleReplaceRegex(FindReplaceParameter parameter) => parameter.IsReplaceRegexMode = !parameter.IsReplaceRegexMode;

    [RelayCommand]
    private Task EditFindFormatting(FindReplaceParameter parameter) =>
        Shell.Current.GoToAsync(nameof(SetFindFormattingOptionsPage), new Dictionary<string, object> { ["ParameterToEdit"] = parameter });

    [RelayCommand]
    private Task EditReplaceFormatting(FindReplaceParameter parameter) =>
        Shell.Current.GoToAsync(nameof(SetReplaceFormattingOptionsPage), new Dictionary<string, object> { ["ParameterToEdit"] = parameter });

    /// <summary>
    /// False at the first row whose regex does not parse; the page is told to focus that entry.
    /// </summary>
    public bool Validate()
    {
        foreach (var parameter in Parameters)
        {
            // Find is checked before Replace, so a row with both patterns invalid reports only
            // Find. For example, Find "(" and Replace "[" in regex mode produce one error, for
            // "(".
            FocusTargetField? invalid = parameter.IsFindRegexMode && !IsValidRegex(parameter.TextToFind) ? FocusTargetField.Find
                : parameter.IsReplaceRegexMode && !IsValidRegex(parameter.TextToReplace) ? FocusTargetField.Replace
                : null;
            if (invalid is { } field)
            {
                var text = field == FocusTargetField.Find ? parameter.TextToFind : parameter.TextToReplace;
                _messagingService.AddError($"Invalid regular expression: {text}", "Find/Replace");
                // The message carries the row and the field so the page can focus that entry. Rows
                // after the first bad one are not checked.
                WeakReferenceMessenger.Default.Send(new FocusInvalidRegexFieldMessage(parameter, field));
                return false;
            }
        }
        return true;
    }

    [RelayCommand]
    private async Task SaveAndReturn()
    {
        if (!Validate())
            return;
        // The stored state is loaded first so its other settings are written back unchanged. A
        // missing state starts a new AppState.
        var state = await _appStateService.LoadStateAsync() ?? new AppState();
        // ToList copies the list itself, but the row objects are shared with Parameters.
        state.FindReplaceParameters = Parameters.ToList();
        await _appStateService.SaveStateAsync(state);
        // The page navigates back only after the save has finished.
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private async Task LoadTemplate()
    {
        // A cancelled picker returns null, and nothing is loaded.
        var file = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = "Load from Excel or CSV template" });
        if (file != null)
            LoadTemplate(file.FullPath);
    }

    /// <summary>
    /// Adds the rows of a .xlsx or .csv template (columns A-L); a header row and empty rows are
    /// skipped. A lone empty row in the list gives way to the loaded ones.
    /// </summary>
    public void LoadTemplate(string path)
    {
        List<string[]> rows;
        try
        {
            // Only the .xlsx extension selects the workbook reader. Any other file is read whole
            // as CSV text.
            rows = Path.GetExtension(path).Equals(".xlsx", StringComparison.OrdinalIgnoreCase) ? ReadXlsx(path) : ReadCsv(File.ReadAllText(path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or FormatException or ArgumentException)
        {
            // Only the listed exception types become an error message. Any other exception
            // propagates to the caller.
            _messagingService.AddError($"Could not load the template {Path.GetFileName(path)}: {ex.Message}", "Find/Replace");
            return;
        }

        // The first row counts as a header if its first cell contains "Find" or "Text" in any
        // case, as "Text To Find" does. A data row whose first cell contains either word is
        // dropped as well.
        if (rows.Count > 0 && (rows[0][0].Contains("Find", StringComparison.OrdinalIgnoreCase) || rows[0][0].Contains("Text", StringComparison.OrdinalIgnoreCase)))
            rows.RemoveAt(0);
        // A single row with no find or replace text is replaced by the template rows. Otherwise
        // the template rows are appended after the existing ones.
        if (Parameters.Count == 1 && Parameters[0].TextToFind.Length == 0 && Parameters[0].TextToReplace.Length == 0)
            Parameters.Clear();
        // Rows whose cells are all blank or whitespace are skipped.
        foreach (var row in rows.Where(r => r.Any(cell => cell.Trim().Length > 0)))
        {
            // Missing columns read as empty text, and flags start from the new row's defaults,
            // which Flag keeps for blank or unknown cells.
            var parameter = new FindReplaceParameter { TextToFind = Cell(row, 0), TextToReplace = Cell(row, 1) };
            parameter.SearchBody = Flag(row, 2, parameter.SearchBody);
            parameter.SearchHeader = Flag(row, 3, parameter.SearchHeader);
            parameter.SearchFooter = Flag(row, 4, parameter.SearchFooter);
            parameter.SearchHyperlinks = Flag(row, 5, parameter.SearchHyperlinks);
            parameter.IgnoreCase = Flag(row, 6, parameter.IgnoreCase);
            parameter.WholeWord = Flag(row, 7, parameter.WholeWord);
            parameter.EntireCell = Flag(row, 8, parameter.EntireCell);
            parameter.ExcelFormula = Flag(row, 9, parameter.ExcelFormula);
            parameter.FileName = Flag(row, 10, parameter.FileName);
            parameter.FollowCase = Flag(row, 11, parameter.FollowCase);
            Parameters.Add(parameter);
        }
        // A template with no data rows, loaded over a lone empty row, leaves the list empty, so an
        // empty row is put back.
        if (Parameters.Count == 0)
            Parameters.Add(new FindReplaceParameter());
    }

    /// <summary>Writes the rows as CSV in the template's columns, where the user chooses.</summary>
    [RelayCommand]
    private async Task ExportCsv()
    {
        var csv = new StringBuilder();
        // The header's first cell is "Text To Find", which the header check in LoadTemplate
        // removes when the export is loaded back.
        csv.AppendLine(string.Join(",", TemplateColumns));
        foreach (var p in Parameters)
        {
            bool[] flags = [p.SearchBody, p.SearchHeader, p.SearchFooter, p.SearchHyperlinks, p.IgnoreCase, p.WholeWord,
                p.EntireCell, p.ExcelFormula, p.FileName, p.FollowCase];
            // Only the two texts are quoted. Flags are written as TRUE or FALSE, which Flag reads
            // back.
            csv.AppendLine(string.Join(",", new[] { Quote(p.TextToFind), Quote(p.TextToReplace) }
                .Concat(flags.Select(f => f ? "TRUE" : "FALSE"))));
        }
        using var content = new MemoryStream(new UTF8Encoding(true).GetBytes(csv.ToString()));
        // A null path means the user cancelled, and no message is shown.
        var path = await _fileSavePickerService.SaveFileAsync("substitutions.csv", content);
        if (path != null)
            _messagingService.AddInfo($"Exported {Parameters.Count} substitutions to {path}", "Find/Replace");
    }

    private static bool IsValidRegex(string pattern)
    {
        try
        {
            // A null pattern is treated as empty, which parses. A pattern that does not parse
            // throws ArgumentException.
            _ = new Regex(pattern ?? string.Empty);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Short rows, such as a CSV line with three fields, give empty text for every column beyond
    /// their end.
    /// </summary>
    private static string Cell(string[] row, int column) => column < row.Length ? row[column] : string.Empty;

    /// <summary>TRUE/YES/1 or FALSE/NO/0 in any case; anything else keeps the row's default.</summary>
    private static bool Flag(string[] row, int column, bool fallback) => Cell(row, column).Trim().ToUpperInvariant() switch
    {
        "TRUE" or "YES" or "1" => true,
        "FALSE" or "NO" or "0" => false,
        _ => fallback
    };

    private static string Quote(string value) =>
        value.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;

    private static List<string[]> ReadXlsx(string path)
    {
        using var workbook = new XLWorkbook(path);
        // Only the first worksheet is read, and only its used rows. Each row becomes exactly
        // twelve cells, from columns 1 to 12, converted to text with the invariant culture.
        return workbook.Worksheets.First().RowsUsed()
            .Select(row => Enumerable.Range(1, TemplateColumns.Length).Select(c => row.Cell(c).Value.ToString(CultureInfo.InvariantCulture)).ToArray())
            .ToList();
    }

    /// <summary>RFC 4180 fields: quoted fields may hold commas, doubled quotes and line breaks.</summary>
    private static List<string[]> ReadCsv(string text)
    {
        var rows = new List<string[]>();
        var row = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (quoted)
            {
                // Inside quotes, a doubled quote adds one quote character, and a single quote ends
                // the quoted part. For example, "a""b" gives a"b.
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
            else if (c == '\n' || c == '\r')
            {
                // CR LF counts as one break, and a lone CR or LF also ends the row. A blank line
                // gives a row with one empty field, which LoadTemplate later skips.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                row.Add(field.ToString()); field.Clear();
                rows.Add(row.ToArray()); row.Clear();
            }
            else field.Append(c);
        }
        // A last line with no trailing break is still kept. After a trailing break nothing is
        // pending, so no extra row is added.
        if (field.Length > 0 || row.Count > 0)
        {
            row.Add(field.ToString());
            rows.Add(row.ToArray());
        }
        return rows;
    }
}

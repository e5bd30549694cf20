/*
 * Runs a WPF PDF editor window in which every change works on temporary copies inside a per-window
 * session folder, and the user's file is written only by Save or Save As. Each edit reads the
 * current working file and writes a new working file through PdfEditorService. Before the edit, a
 * snapshot of the old state is pushed onto an undo stack, so a failed edit leaves the document
 * unchanged. Any change of the working file is followed by RefreshDocumentAsync, which rebuilds
 * the page list and renders the selected page through PdfPreviewService. A mouse drag on the
 * preview selects a rectangle, which ReplaceText converts from screen units to page points.
 * Closing the window deletes the session folder and every temporary file in it.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UpdaterPDF.Models;
using UpdaterPDF.Services;

namespace UpdaterPDF;

public partial class MainWindow : Window
{
    /// <summary>
    /// Holds every working, undo and password-protected temporary file for this window, and is
    /// removed in Window_Closing.
    /// </summary>
    private readonly string _sessionDirectory;
    /// <summary>
    /// Paths of pre-edit snapshots, newest on top; Undo pops one and makes it the working file.
    /// </summary>
    private readonly Stack<string> _undoFiles = new();
    /// <summary>
    /// The current document state; edits replace this path with a new file instead of overwriting
    /// it.
    /// </summary>
    private string? _workingFile;
    /// <summary>
    /// Target of Save; it is null for a new document, which sends Save to Save As.
    /// </summary>
    private string? _documentPath;
    private int _pageCount;
    private bool _isDirty;
    /// <summary>
    /// Blocks a second edit from starting while an awaited refresh of the first is still running,
    /// since async void handlers can re-enter.
    /// </summary>
    private bool _isBusy;
    /// <summary>
    /// Drag start and finished selection are both in preview-image coordinates (DIPs), not PDF
    /// points.
    /// </summary>
    private Point? _selectionStart;
    private Rect? _selectedPreviewArea;

    public MainWindow(AuthSession session)
    {
        InitializeComponent();
        LicenseInfoText.Text = BuildLicenseInfo(session);
        // The "N" GUID format is 32 hex digits without hyphens, so each window gets its own folder
        // under the shared temp root.
        _sessionDirectory = Path.Combine(Path.GetTempPath(), "UpdaterPDF", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_sessionDirectory);
    }

    private static string L(string key, params object[] args) => Localization.Get(key, args);

    private static string BuildLicenseInfo(AuthSession session)
    {
        // A trial licence ignores LicenseName; otherwise a blank name falls back to the generic
        // label.
        var product = session.LicenseType == "trial"
            ? L("TrialLicense")
            : (string.IsNullOrWhiteSpace(session.LicenseName) ? L("GenericLicense") : session.LicenseName);
        // The start date falls back to the last server time when StartsAtUtc is null; both dates
        // are shown in local time.
        var period = session.ExpiresAtUtc is null
            ? L("NoExpiry")
            : $"{(session.StartsAtUtc ?? session.LastServerTimeUtc).ToLocalTime():yyyy.MM.dd} ~ {session.ExpiresAtUtc.Value.ToLocalTime():yyyy.MM.dd}";
        return $"{product}  ·  {period}" + (session.IsOffline ? $"  ·  {L("Offline")}" : "");
    }

    /// <summary>
    /// Maps "no selection" (-1) to page 0, so page actions target the first page instead of
    /// failing.
    /// </summary>
    private int SelectedPageIndex => Math.Max(0, PageList.SelectedIndex);

    private async void New_Click(object sender, RoutedEventArgs e)
    {
        if (!ConfirmDiscardChanges()) return;

        try
        {
            ResetSession();
            _workingFile = NextWorkingPath();
            PdfEditorService.CreateNew(_workingFile);
            _documentPath = null;
            // A new document exists only in the session folder, so it starts dirty and prompts
            // before it is discarded.
            _isDirty = true;
            await RefreshDocumentAsync(0);
            SetStatus(L("Created"));
        }
        catch (Exception ex)
        {
            ShowError(L("CreateFailed"), ex);
        }
    }

    private async void Open_Click(object sender, RoutedEventArgs e)
    {
        if (!ConfirmDiscardChanges()) return;

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = L("OpenPdf"),
            Filter = L("PdfFilter"),
            CheckFileExists = true
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            ResetSession();
            _workingFile = NextWorkingPath();
            // Edits run on this copy, so the file the user picked stays untouched until a save.
            File.Copy(dialog.FileName, _workingFile, overwrite: true);
            _documentPath = dialog.FileName;
            _isDirty = false;
            await RefreshDocumentAsync(0);
            SetStatus(L("Opened"));
        }
        catch (Exception ex)
        {
            ShowError(L("OpenFailed"), ex);
        }
    }

    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        if (_workingFile is null)
        {
            MessageBox.Show(L("OpenFirst"), "UpdaterPDF");
            return;
        }

        if (_documentPath is null)
        {
            await SaveAsAsync();
            return;
        }

        try
        {
            ExportDocument(_documentPath);
            _isDirty = false;
            UpdateTitle();
            SetStatus(L("Saved", _documentPath));
        }
        catch (Exception ex)
        {
            ShowError(L("SaveFailed"), ex);
        }
    }

    private async void SaveAs_Click(object sender, RoutedEventArgs e) => await SaveAsAsync();

    private async Task SaveAsAsync()
    {
        if (_workingFile is null)
        {
            MessageBox.Show(L("OpenFirst"), "UpdaterPDF");
            return;
        }

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = L("SavePdf"),
            Filter = L("PdfFilter"),
            DefaultExt = ".pdf",
            AddExtension = true,
            FileName = _documentPath is null ? L("DefaultFileName") : Path.GetFileName(_documentPath)
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            ExportDocument(dialog.FileName);
            _documentPath = dialog.FileName;
            _isDirty = false;
            UpdateTitle();
            SetStatus(L("Saved", _documentPath));
            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            ShowError(L("SaveFailed"), ex);
        }
    }

    /// <summary>
    /// Inserts after the selected page and selects the new page: with page 3 selected (index 2),
    /// the blank page goes to index 3.
    /// </summary>
    private async void AddPage_Click(object sender, RoutedEventArgs e)
        => await ApplyEditAsync((input, output) => PdfEditorService.AddBlankPage(input, output, SelectedPageIndex + 1), SelectedPageIndex + 1, L("BlankAdded"));

    private async void DeletePage_Click(object sender, RoutedEventArgs e)
    {
        if (_workingFile is null) return;
        if (MessageBox.Show(L("DeleteQuestion", SelectedPageIndex + 1),
                L("DeleteTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        // Selects the previous page after a delete; deleting index 0 stays on index 0, and
        // RefreshDocumentAsync clamps any index past the end.
        await ApplyEditAsync((input, output) => PdfEditorService.DeletePage(input, output, SelectedPageIndex),
            Math.Max(0, SelectedPageIndex - 1), L("PageDeleted"));
    }

    private async void RotatePage_Click(object sender, RoutedEventArgs e)
        => await ApplyEditAsync((input, output) => PdfEditorService.RotatePage(input, output, SelectedPageIndex), SelectedPageIndex, L("PageRotated"));

    private async void DuplicatePage_Click(object sender, RoutedEventArgs e)
        => await ApplyEditAsync((input, output) => PdfEditorService.DuplicatePage(input, output, SelectedPageIndex), SelectedPageIndex + 1, L("PageDuplicated"));

    private async void AddText_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(OverlayTextBox.Text))
        {
            MessageBox.Show(L("EnterText"), "UpdaterPDF");
            return;
        }

        // The checks short-circuit, so only the first invalid field shows its message;
        // TryReadNumber also rejects negatives.
        if (!TryReadNumber(XTextBox, L("XPosition"), out var x) ||
            !TryReadNumber(YTextBox, L("YPosition"), out var y) ||
            !TryReadNumber(FontSizeTextBox, L("FontSize"), out var fontSize))
            return;
        // Inclusive range: 4 and 200 are accepted, and 3.9 is rejected.
        if (fontSize is < 4 or > 200)
        {
            MessageBox.Show(L("FontRange"), "UpdaterPDF");
            return;
        }

        await ApplyEditAsync((input, output) => PdfEditorService.AddText(input, output, SelectedPageIndex, OverlayTextBox.Text, x, y, fontSize),
            SelectedPageIndex, L("TextAdded"));
    }

    private async void AddRectangle_Click(object sender, RoutedEventArgs e)
    {
        if (!TryReadNumber(XTextBox, L("XPosition"), out var x) ||
            !TryReadNumber(YTextBox, L("YPosition"), out var y) ||
            !TryReadNumber(WidthTextBox, L("WidthHeight"), out var width) ||
            !TryReadNumber(HeightTextBox, L("WidthHeight"), out var height))
            return;
        // Needed because TryReadNumber accepts 0, which would give an empty rectangle.
        if (width <= 0 || height <= 0)
        {
            MessageBox.Show(L("PositiveSize"), "UpdaterPDF");
            return;
        }

        await ApplyEditAsync((input, output) => PdfEditorService.AddRectangle(input, output, SelectedPageIndex, x, y, width, height),
            SelectedPageIndex, L("RectangleAdded"));
    }

    private async void ReplaceText_Click(object sender, RoutedEventArgs e)
    {
        // Uses the same 3×3 DIP minimum that the mouse-up handler reports as "too small".
        if (_selectedPreviewArea is not { Width: >= 3, Height: >= 3 })
        {
            MessageBox.Show(L("SelectArea"), "UpdaterPDF");
            return;
        }
        if (string.IsNullOrWhiteSpace(OverlayTextBox.Text))
        {
            MessageBox.Show(L("EnterReplacement"), "UpdaterPDF");
            return;
        }
        if (!TryReadNumber(FontSizeTextBox, L("FontSize"), out var fontSize))
            return;
        if (fontSize is < 4 or > 200)
        {
            MessageBox.Show(L("FontRange"), "UpdaterPDF");
            return;
        }
        // A zero ActualWidth would make the scale factors below divide by zero.
        if (_workingFile is null || PreviewImage.ActualWidth <= 0) return;

        var area = _selectedPreviewArea.Value;
        var (pageWidth, pageHeight) = PdfEditorService.GetPageSize(_workingFile, SelectedPageIndex);
        // Scales each axis on its own: a 595-point-wide page shown 850 DIPs wide gives 0.7, so a
        // selection at X = 100 becomes 70 points.
        var pointPerDipX = pageWidth / PreviewImage.ActualWidth;
        var pointPerDipY = pageHeight / PreviewImage.ActualHeight;

        await ApplyEditAsync((input, output) => PdfEditorService.ReplaceText(input, output, SelectedPageIndex, OverlayTextBox.Text,
                area.X * pointPerDipX, area.Y * pointPerDipY,
                area.Width * pointPerDipX, area.Height * pointPerDipY,
                fontSize),
            SelectedPageIndex, L("SentenceReplaced"));
        // Runs whether or not the edit succeeded, because ApplyEditAsync reports its own errors
        // and does not throw.
        ClearSelection();
    }

    private void PreviewSurface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (_workingFile is null || PreviewImage.Source is null) return;

        // Clamping keeps the start inside the image even when the press lands on the surface
        // margin.
        _selectionStart = ClampToPreview(e.GetPosition(PreviewSurface));
        _selectedPreviewArea = null;
        SelectionRectangle.Visibility = Visibility.Visible;
        // Mouse capture keeps move and up events coming when the drag leaves the surface.
        PreviewSurface.CaptureMouse();
        UpdateSelectionRectangle(new Rect(_selectionStart.Value, _selectionStart.Value));
    }

    private void PreviewSurface_MouseMove(object sender, MouseEventArgs e)
    {
        // Ignores plain hovering and any move after the button was released outside a captured
        // drag.
        if (_selectionStart is not { } start || e.LeftButton != MouseButtonState.Pressed) return;
        UpdateSelectionRectangle(new Rect(start, ClampToPreview(e.GetPosition(PreviewSurface))));
    }

    private void PreviewSurface_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_selectionStart is not { } start) return;

        // Rect(Point, Point) normalises the corners, so dragging up or left still gives a positive
        // width and height.
        _selectedPreviewArea = new Rect(start, ClampToPreview(e.GetPosition(PreviewSurface)));
        _selectionStart = null;
        PreviewSurface.ReleaseMouseCapture();
        UpdateSelectionRectangle(_selectedPreviewArea.Value);
        SetStatus(_selectedPreviewArea.Value.Width >= 3 && _selectedPreviewArea.Value.Height >= 3
            ? L("AreaSelected") : L("AreaTooSmall"));
    }

    private Point ClampToPreview(Point point) => new(
        Math.Clamp(point.X, 0, PreviewImage.ActualWidth),
        Math.Clamp(point.Y, 0, PreviewImage.ActualHeight));

    private void UpdateSelectionRectangle(Rect area)
    {
        Canvas.SetLeft(SelectionRectangle, area.X);
        Canvas.SetTop(SelectionRectangle, area.Y);
        SelectionRectangle.Width = area.Width;
        SelectionRectangle.Height = area.Height;
    }

    private void ClearSelection()
    {
        _selectionStart = null;
        _selectedPreviewArea = null;
        SelectionRectangle.Visibility = Visibility.Hidden;
        PreviewSurface.ReleaseMouseCapture();
    }

    /// <summary>
    /// Snapshots the input, writes the edit to a fresh path and checks the result, then commits by
    /// swapping _workingFile; the input file is never overwritten.
    /// </summary>
    private async Task ApplyEditAsync(Action<string, string> editAction, int pageToSelect, string successMessage)
    {
        if (_workingFile is null)
        {
            MessageBox.Show(L("OpenFirst"), "UpdaterPDF");
            return;
        }
        // A second request while busy is dropped silently instead of queued.
        if (_isBusy) return;

        _isBusy = true;
        var input = _workingFile;
        var output = NextWorkingPath();
        var undo = Path.Combine(_sessionDirectory, $"undo-{Guid.NewGuid():N}.pdf");
        var committed = false;
        try
        {
            // The snapshot is taken before the edit, so Undo restores exactly this state.
            File.Copy(input, undo);
            editAction(input, output);
            // Throws if the output is missing, empty or unreadable, which routes to the rollback
            // below.
            ValidatePdf(output);
            _undoFiles.Push(undo);
            _workingFile = output;
            committed = true;
            _isDirty = true;
            await RefreshDocumentAsync(pageToSelect);
            SetStatus(successMessage);
        }
        catch (Exception ex)
        {
            // Once committed, output is the document and undo is on the stack, so a failed refresh
            // removes neither.
            if (!committed)
            {
                TryDelete(output);
                TryDelete(undo);
            }
            ShowError(L("EditFailed"), ex);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private async void Undo_Click(object sender, RoutedEventArgs e)
    {
        if (_undoFiles.Count == 0)
        {
            SetStatus(L("NothingToUndo"));
            return;
        }

        try
        {
            // The replaced working file is not pushed anywhere, so undo goes only backwards; the
            // document is marked dirty even when it returns to the saved state.
            _workingFile = _undoFiles.Pop();
            _isDirty = true;
            // Clamps to the restored document's last page: undoing an added page with index 4
            // selected in a 5-page file gives min(4, 3) = 3.
            await RefreshDocumentAsync(Math.Min(SelectedPageIndex, PdfEditorService.GetPageCount(_workingFile) - 1));
            SetStatus(L("UndoDone"));
        }
        catch (Exception ex)
        {
            ShowError(L("UndoFailed"), ex);
        }
    }

    private async void PageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // During an edit, RefreshDocumentAsync sets SelectedIndex, which lands here and is
        // skipped, because the refresh renders the page itself.
        if (_workingFile is null || PageList.SelectedIndex < 0 || _isBusy) return;
        await RenderSelectedPageAsync();
    }

    private async Task RefreshDocumentAsync(int pageToSelect)
    {
        if (_workingFile is null) return;
        _pageCount = PdfEditorService.GetPageCount(_workingFile);
        // Labels are 1-based, while list indexes stay 0-based.
        PageList.ItemsSource = Enumerable.Range(1, _pageCount)
            .Select(i => L("PageLabel", i)).ToList();
        PageList.SelectedIndex = Math.Clamp(pageToSelect, 0, _pageCount - 1);
        EmptyMessage.Visibility = Visibility.Collapsed;
        await RenderSelectedPageAsync();
        UpdateTitle();
    }

    private async Task RenderSelectedPageAsync()
    {
        if (_workingFile is null || PageList.SelectedIndex < 0) return;
        try
        {
            StatusText.Text = L("Rendering");
            var (file, page) = (_workingFile, PageList.SelectedIndex);
            var image = await PdfPreviewService.RenderPageAsync(file, page, 900u);
            // A click while an edit is busy (which PageList_SelectionChanged skips), or an undo,
            // can change the page or file during the await; the current one is then rendered.
            if (file != _workingFile || page != PageList.SelectedIndex)
            {
                // Starts again with the current file and page, so a stale image is never shown.
                await RenderSelectedPageAsync();
                return;
            }
            PreviewImage.Source = image;
            // Clears the old selection, because its coordinates belonged to the previous image.
            ClearSelection();
            PageFrame.Visibility = Visibility.Visible;
            PageInfoText.Text = L("PageInfo", PageList.SelectedIndex + 1, _pageCount);
            StatusText.Text = L("Ready");
        }
        catch (Exception ex)
        {
            PreviewImage.Source = null;
            // Preview errors go to the status bar only, with no dialog.
            SetStatus(L("PreviewError", ex.Message));
        }
    }

    private static bool TryReadNumber(TextBox textBox, string label, out double value)
    {
        // Swapping commas for dots lets "12,5" parse as 12.5 in any locale; "1,000" therefore
        // reads as 1.
        if (double.TryParse(textBox.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
            && double.IsFinite(value)
            && value >= 0)
            return true;

        // Focuses and selects the bad field so the user can retype it at once.
        MessageBox.Show(L("InvalidNumber", label), L("InputCheck"));
        textBox.Focus();
        textBox.SelectAll();
        return false;
    }

    private static void ValidatePdf(string path)
    {
        if (!File.Exists(path) || new FileInfo(path).Length == 0)
            throw new InvalidDataException(L("PdfNotCreated"));
        // The count is discarded; only an exception raised while reading the file matters here.
        PdfEditorService.GetPageCount(path);
    }

    /// <summary>
    /// Each call returns a new unique path, so no working file is ever reused.
    /// </summary>
    private string NextWorkingPath() => Path.Combine(_sessionDirectory, $"work-{Guid.NewGuid():N}.pdf");

    private void ExportDocument(string destinationPath)
    {
        if (_workingFile is null) throw new InvalidOperationException(L("NoPdfToSave"));
        // Without a password, the working file is copied out as it is.
        if (UsePasswordCheckBox.IsChecked != true)
        {
            File.Copy(_workingFile, destinationPath, overwrite: true);
            return;
        }

        if (string.IsNullOrEmpty(SavePasswordBox.Password))
            throw new InvalidOperationException(L("EnterPassword"));

        // The protected copy is built in the session folder and deleted in the finally block, even
        // when encryption or the copy fails.
        var protectedFile = NextWorkingPath();
        try
        {
            PdfEditorService.SaveWithPassword(_workingFile, protectedFile, SavePasswordBox.Password);
            File.Copy(protectedFile, destinationPath, overwrite: true);
        }
        finally
        {
            TryDelete(protectedFile);
        }
    }

    private void ResetSession()
    {
        // Only the paths are dropped; the snapshot files remain until the session folder is
        // deleted.
        _undoFiles.Clear();
        _workingFile = null;
        _documentPath = null;
        _pageCount = 0;
        PreviewImage.Source = null;
        ClearSelection();
        PageList.ItemsSource = null;
    }

    private bool ConfirmDiscardChanges()
    {
        // A clean document is discarded without asking.
        if (!_isDirty) return true;
        return MessageBox.Show(
            L("DiscardMessage"),
            L("DiscardTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
    }

    private void UpdateTitle()
    {
        var name = _documentPath is null ? L("NewDocumentName") : Path.GetFileName(_documentPath);
        // A trailing asterisk marks unsaved changes in both the label and the window title.
        DocumentNameText.Text = name + (_isDirty ? " *" : "");
        Title = name + (_isDirty ? " *" : "") + " - UpdaterPDF";
    }

    private void SetStatus(string message) => StatusText.Text = message;

    private static void ShowError(string message, Exception ex) =>
        MessageBox.Show(message + "\n\n" + ex.Message, "UpdaterPDF", MessageBoxButton.OK, MessageBoxImage.Error);

    private static void TryDelete(string path)
    {
        // Best-effort cleanup: a locked or missing file is ignored, so the operation that called
        // it is not interrupted.
        try { if (File.Exists(path)) File.Delete(path); } catch { }
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (!ConfirmDiscardChanges())
        {
            e.Cancel = true;
            return;
        }
        // Removes the session folder recursively; errors are swallowed so the window still closes.
        try { if (Directory.Exists(_sessionDirectory)) Directory.Delete(_sessionDirectory, true); } catch { }
    }
}

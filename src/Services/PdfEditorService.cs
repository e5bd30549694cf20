using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace UpdaterPDF.Services;

/// <summary>
/// Page and drawing edits on PDF files. Every edit reads input and writes a new output, so the
/// input stays as it was and MainWindow's undo can keep it as its snapshot. Coordinates are points
/// from the top-left of the page as the preview shows it, with the page's rotation applied.
/// </summary>
internal static class PdfEditorService
{
    // Malgun Gothic shows Korean on Windows; where it is missing, the font resolver falls back to
    // the first installed font.
    private const string FontFamily = "Malgun Gothic";

    public static void CreateNew(string path)
    {
        using var document = new PdfDocument();
        document.AddPage();
        document.Save(path);
    }

    public static int GetPageCount(string path)
    {
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly);
        return document.PageCount;
    }

    /// <summary>
    /// The size as the page is shown: a page turned by 90 or 270 degrees swaps width and height.
    /// </summary>
    public static (double Width, double Height) GetPageSize(string path, int pageIndex)
    {
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly);
        var page = document.Pages[pageIndex];
        return Rotation(page) % 180 == 0
            ? (page.MediaBox.Width, page.MediaBox.Height)
            : (page.MediaBox.Height, page.MediaBox.Width);
    }

    public static void AddBlankPage(string input, string output, int index)
        => Edit(input, output, document => document.InsertPage(index));

    public static void DeletePage(string input, string output, int index)
        => Edit(input, output, document =>
        {
            // A document without pages cannot be shown or edited further, so the edit fails and
            // the caller keeps the current file.
            if (document.PageCount <= 1)
                throw new InvalidOperationException("The only page of a document cannot be deleted.");
            document.Pages.RemoveAt(index);
        });

    public static void RotatePage(string input, string output, int index)
        => Edit(input, output, document => SetRotation(document.Pages[index], (Rotation(document.Pages[index]) + 90) % 360));

    /// <summary>
    /// A page cannot be inserted twice into its own document, so the copy is imported from a second
    /// reading of the input.
    /// </summary>
    public static void DuplicatePage(string input, string output, int index)
    {
        using var source = PdfReader.Open(input, PdfDocumentOpenMode.Import);
        Edit(input, output, document => document.Pages.Insert(index + 1, source.Pages[index]));
    }

    public static void AddText(string input, string output, int pageIndex, string text, double x, double y, double fontSize)
        => Draw(input, output, pageIndex, graphics => DrawLines(graphics, text, x, y, fontSize));

    public static void AddRectangle(string input, string output, int pageIndex, double x, double y, double width, double height)
        => Draw(input, output, pageIndex, graphics => graphics.DrawRectangle(XBrushes.Blue, x, y, width, height));

    public static void ReplaceText(string input, string output, int pageIndex, string text, double x, double y, double width, double height, double fontSize)
        => Draw(input, output, pageIndex, graphics =>
        {
            graphics.DrawRectangle(XBrushes.White, x, y, width, height);
            DrawLines(graphics, text, x, y, fontSize);
        });

    public static void SaveWithPassword(string input, string output, string password)
        => Edit(input, output, document => document.SecuritySettings.UserPassword = password);

    private static void Edit(string input, string output, Action<PdfDocument> edit)
    {
        using var document = PdfReader.Open(input, PdfDocumentOpenMode.Modify);
        edit(document);
        document.Save(output);
    }

    /// <summary>
    /// The page is drawn on unturned, with a transform that maps shown coordinates onto it, and is
    /// turned back afterwards.
    /// </summary>
    private static void Draw(string input, string output, int pageIndex, Action<XGraphics> draw)
        => Edit(input, output, document =>
        {
            var page = document.Pages[pageIndex];
            var rotation = Rotation(page);
            double width = page.MediaBox.Width, height = page.MediaBox.Height;
            SetRotation(page, 0);
            using (var graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
            {
                // The shown top-left corner lies at the unturned page's bottom-left for 90 degrees,
                // bottom-right for 180 and top-right for 270.
                graphics.TranslateTransform(rotation is 180 or 270 ? width : 0, rotation is 90 or 180 ? height : 0);
                graphics.RotateTransform(-rotation);
                draw(graphics);
            }
            SetRotation(page, rotation);
        });

    /// <summary>
    /// Draws each typed line below the one before, with the first line's top-left at (x, y).
    /// </summary>
    private static void DrawLines(XGraphics graphics, string text, double x, double y, double fontSize)
    {
        var font = new XFont(FontFamily, fontSize, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
        var lines = text.Replace("\r\n", "\n").Split('\n');
        for (var i = 0; i < lines.Length; i++)
            graphics.DrawString(lines[i], font, XBrushes.Black, x, y + i * font.GetHeight(), XStringFormats.TopLeft);
    }

    /// <summary>
    /// PdfSharpCore reads a page turned by 90 or 270 degrees as landscape, draws on a landscape page
    /// in its own way, which does not match how the page is shown, and on saving a landscape page
    /// turned by 0 or 180 degrees swaps its media box. Marked portrait, the page keeps its size and
    /// is drawn on as it lies unturned.
    /// </summary>
    private static void SetRotation(PdfPage page, int degrees)
    {
        page.Rotate = degrees;
        page.Orientation = PdfSharpCore.PageOrientation.Portrait;
    }

    private static int Rotation(PdfPage page) => (page.Rotate % 360 + 360) % 360;
}

/*
 * Each test writes PDFs with PdfEditorService into its own temporary folder and reads them back
 * with PdfPig. Apply runs one edit from an input path to a fresh output path, so an edit can be
 * chained onto the one before or its input checked afterwards. Document builds the inputs by
 * chaining CreateNew, AddBlankPage and AddText. TopLeft and FilledArea turn PdfPig's bottom-left
 * positions into distances from the shown top-left, so they can be compared with the coordinates
 * passed to the service.
 */
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UpdaterPDF.Services;
using Xunit;

namespace UpdaterPDF.Tests;

/// <summary>
/// Each edit is checked by what a PDF reader sees in the written file. PdfPig gives positions on
/// the page as it is shown, rotation applied, from its bottom-left corner.
/// </summary>
public sealed class PdfEditorServiceTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
    /// deletes it with everything in it.
    /// </summary>
    private readonly string _directory = Directory.CreateTempSubdirectory("UpdaterPDF.Tests").FullName;

    public void Dispose() => Directory.Delete(_directory, true);

    [Fact]
    public void CreateNewWritesOneBlankPage()
    {
        var path = NewPath();
        PdfEditorService.CreateNew(path);

        Assert.Equal([""], PageTexts(path));
        // The page is unturned, so GetPageSize returns the media box's width and height in that
        // order.
        Assert.Equal((595, 842), PdfEditorService.GetPageSize(path, 0));
    }

    [Fact]
    public void AddBlankPageInsertsAtIndexAndLeavesInputAsItWas()
    {
        var input = Document("one", "two");
        var output = Apply(input, (i, o) => PdfEditorService.AddBlankPage(i, o, 1));

        Assert.Equal(["one", "", "two"], PageTexts(output));
        // The input still reads as before, because Edit saves only to the output path.
        Assert.Equal(["one", "two"], PageTexts(input));
    }

    [Fact]
    public void DeletePageRemovesThatPage()
    {
        var output = Apply(Document("one", "two", "three"), (i, o) => PdfEditorService.DeletePage(i, o, 1));

        Assert.Equal(["one", "three"], PageTexts(output));
    }

    [Fact]
    public void DeletingTheOnlyPageFailsAndWritesNothing()
    {
        var input = Document("one");
        var output = NewPath();

        // DeletePage throws before Save is reached, so no output file is created.
        Assert.Throws<InvalidOperationException>(() => PdfEditorService.DeletePage(input, output, 0));
        Assert.False(File.Exists(output));
        Assert.Equal(["one"], PageTexts(input));
    }

    [Fact]
    public void DuplicatePageInsertsCopyRightAfterIt()
    {
        // A copy of page 0 goes in at index 0 + 1, directly after the page it copies.
        var output = Apply(Document("one", "two"), (i, o) => PdfEditorService.DuplicatePage(i, o, 0));

        Assert.Equal(["one", "one", "two"], PageTexts(output));
    }

    [Fact]
    public void RotatePageTurnsClockwiseAndSwapsShownSize()
    {
        var once = Apply(Document("one"), (i, o) => PdfEditorService.RotatePage(i, o, 0));
        var twice = Apply(once, (i, o) => PdfEditorService.RotatePage(i, o, 0));

        // 0 + 90 gives 90, and the shown size swaps. A second turn gives 180, and the size swaps
        // back.
        Assert.Equal(90, Read(once, pdf => pdf.GetPage(1).Rotation.Value));
        Assert.Equal((842, 595), PdfEditorService.GetPageSize(once, 0));
        Assert.Equal(180, Read(twice, pdf => pdf.GetPage(1).Rotation.Value));
        Assert.Equal((595, 842), PdfEditorService.GetPageSize(twice, 0));
    }

    [Fact]
    public void AddTextWritesEachLineBelowTheOneBeforeFromTopLeft()
    {
        // "\r\n" becomes "\n" before the split, so this gives two lines, "first" and "second".
        var output = Apply(Document(), (i, o) => PdfEditorService.AddText(i, o, 0, "first\r\nsecond", 100, 200, 20));

        var (first, second) = Read(output, pdf =>
        {
            var page = pdf.GetPage(1);
            var words = page.GetWords().ToList();
            return (TopLeft(page, words.Single(w => w.Text == "first")), TopLeft(page, words.Single(w => w.Text == "second")));
        });
        AssertTextTopLeft((100, 200), 20, first);
        Assert.Equal(100, second.X, 1.0);
        // The second line starts one font height lower, and for a 20-point font that gap falls
        // between 20 and 30 points.
        Assert.InRange(second.Y - first.Y, 20, 30);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void AddTextOnRotatedPageLandsAtShownTopLeft(int quarterTurns)
    {
        var path = Document();
        // One, two and three turns give 90, 180 and 270 degrees. Each chooses a different origin
        // for Draw's translation, and the text must still land at (60, 80).
        for (var turn = 0; turn < quarterTurns; turn++)
            path = Apply(path, (i, o) => PdfEditorService.RotatePage(i, o, 0));
        var output = Apply(path, (i, o) => PdfEditorService.AddText(i, o, 0, "turned", 60, 80, 20));

        var topLeft = Read(output, pdf =>
        {
            var page = pdf.GetPage(1);
            return TopLeft(page, page.GetWords().Single());
        });
        AssertTextTopLeft((60, 80), 20, topLeft);
    }

    [Fact]
    public void AddRectangleFillsBlueArea()
    {
        var output = Apply(Document(), (i, o) => PdfEditorService.AddRectangle(i, o, 0, 100, 200, 80, 40));

        // FilledArea rounds to two decimals, so the exact tuple can be compared. (0, 0, 1) is pure
        // blue in RGB.
        Assert.Equal((100, 200, 80, 40), FilledArea(output, (0, 0, 1)));
    }

    [Fact]
    public void ReplaceTextCoversAreaInWhiteAndWritesTextFromItsTopLeft()
    {
        // The old word lies at (50, 50) inside the white area (40..240, 40..80). The white fill
        // only covers it, and it remains in the text, so the new word is picked out by its text.
        var output = Apply(Document("old"), (i, o) => PdfEditorService.ReplaceText(i, o, 0, "new", 40, 40, 200, 40, 14));

        Assert.Equal((40, 40, 200, 40), FilledArea(output, (1, 1, 1)));
        var topLeft = Read(output, pdf =>
        {
            var page = pdf.GetPage(1);
            return TopLeft(page, page.GetWords().Single(w => w.Text == "new"));
        });
        AssertTextTopLeft((40, 40), 14, topLeft);
    }

    [Fact]
    public void SaveWithPasswordOpensOnlyWithThatPassword()
    {
        var output = Apply(Document("one"), (i, o) => PdfEditorService.SaveWithPassword(i, o, "open sesame"));

        // Opening without a password and opening with a wrong one must both fail.
        Assert.ThrowsAny<Exception>(() => PdfDocument.Open(output).Dispose());
        Assert.ThrowsAny<Exception>(() => PdfDocument.Open(output, new ParsingOptions { Password = "wrong" }).Dispose());
        using var pdf = PdfDocument.Open(output, new ParsingOptions { Password = "open sesame" });
        Assert.Equal("one", pdf.GetPage(1).Text);
    }

    private string NewPath() => Path.Combine(_directory, $"{Guid.NewGuid():N}.pdf");

    private string Apply(string input, Action<string, string> edit)
    {
        var output = NewPath();
        edit(input, output);
        return output;
    }

    /// <summary>
    /// A document with a page for each word, written on it, so that the page order can be read back.
    /// </summary>
    private string Document(params string[] words)
    {
        var path = NewPath();
        PdfEditorService.CreateNew(path);
        for (var index = 0; index < words.Length; index++)
        {
            var page = index;
            // Page 0 already exists from CreateNew, so only later words insert a page first. Each
            // word is written at (50, 50) in 14 points.
            if (page > 0) path = Apply(path, (i, o) => PdfEditorService.AddBlankPage(i, o, page));
            path = Apply(path, (i, o) => PdfEditorService.AddText(i, o, page, words[page], 50, 50, 14));
        }
        return path;
    }

    private static T Read<T>(string path, Func<PdfDocument, T> read)
    {
        using var pdf = PdfDocument.Open(path);
        return read(pdf);
    }

    private static string[] PageTexts(string path) => Read(path, pdf => pdf.GetPages().Select(page => page.Text).ToArray());

    /// <summary>
    /// PdfPig measures Y upward from the bottom, so page height minus the box's top gives the
    /// distance down from the shown top.
    /// </summary>
    private static (double X, double Y) TopLeft(Page page, Word word) => (word.BoundingBox.Left, page.Height - word.BoundingBox.Top);

    /// <summary>
    /// The glyphs' top lies a little below the top of the line, by the font's ascent over its
    /// capital height.
    /// </summary>
    private static void AssertTextTopLeft((double X, double Y) expected, double fontSize, (double X, double Y) actual)
    {
        Assert.Equal(expected.X, actual.X, 1.5);
        // X must match within 1.5 points. Y may lie up to half the font size below the requested
        // top.
        Assert.InRange(actual.Y, expected.Y, expected.Y + fontSize / 2);
    }

    /// <summary>
    /// The shown top-left and size of the one filled area of the given colour on the first page.
    /// </summary>
    private static (double X, double Y, double Width, double Height) FilledArea(string path, (double R, double G, double B) colour)
        => Read(path, pdf =>
        {
            var page = pdf.GetPage(1);
            // Single fails unless exactly one filled path has that colour.
            PdfRectangle area = page.Paths.Single(p => p.IsFilled && p.FillColor?.ToRGBValues() == colour).GetBoundingRectangle()!.Value;
            return (Math.Round(area.Left, 2), Math.Round(page.Height - area.Top, 2), Math.Round(area.Width, 2), Math.Round(area.Height, 2));
        });
}

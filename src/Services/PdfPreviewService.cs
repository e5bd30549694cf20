using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Windows.Data.Pdf;
using Windows.Storage;
using Windows.Storage.Streams;

namespace UpdaterPDF.Services;

/// <summary>
/// Renders page previews with the PDF renderer that Windows itself ships.
/// </summary>
internal static class PdfPreviewService
{
    /// <summary>
    /// The image is frozen, so it can be shown whichever thread finishes the render.
    /// </summary>
    public static async Task<ImageSource> RenderPageAsync(string path, int pageIndex, uint width)
    {
        var file = await StorageFile.GetFileFromPathAsync(Path.GetFullPath(path));
        var document = await PdfDocument.LoadFromFileAsync(file);
        using var page = document.GetPage((uint)pageIndex);
        using var stream = new InMemoryRandomAccessStream();
        await page.RenderToStreamAsync(stream, new PdfPageRenderOptions { DestinationWidth = width });
        stream.Seek(0);

        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad decodes the whole stream now, so the stream can be disposed when this returns.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream.AsStream();
        image.EndInit();
        image.Freeze();
        return image;
    }
}

/*
 * Builds the API settings from an embedded JSON resource, using defaults when the resource is
 * missing or deserializes to null. An environment variable can then override the base URL. The URL
 * and timeout are validated and rejected with InvalidDataException, and the URL is normalized.
 */
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UpdaterPDF.Services;

internal sealed class ApiSettings
{
    public string BaseUrl { get; set; } = "https://portal.example/";
    public int TimeoutSeconds { get; set; } = 10;

    public static ApiSettings Load()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        using Stream? stream = assembly.GetManifestResourceStream("UpdaterPDF.apisettings.json");
        // Web defaults match camelCase JSON names case-insensitively.
        ApiSettings settings = stream is null ? new() :
            JsonSerializer.Deserialize<ApiSettings>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web)) ?? new();
        settings.BaseUrl = Environment.GetEnvironmentVariable("UPDATERPDF_API_BASE_URL") ?? settings.BaseUrl;
        // Rejects relative URLs, non-HTTPS schemes and URLs that embed user credentials.
        if (!Uri.TryCreate(settings.BaseUrl, UriKind.Absolute, out Uri? endpoint) ||
            endpoint.Scheme != Uri.UriSchemeHttps ||
            !string.IsNullOrEmpty(endpoint.UserInfo))
            throw new InvalidDataException("The API address must be a secure HTTPS URL.");
        // Bounds are inclusive, so 3 and 60 pass while 2 or 61 throw.
        if (settings.TimeoutSeconds is < 3 or > 60)
            throw new InvalidDataException("The API timeout must be between 3 and 60 seconds.");
        // Guarantees a trailing slash on the stored URL.
        settings.BaseUrl = endpoint.AbsoluteUri.EndsWith('/') ? endpoint.AbsoluteUri : endpoint.AbsoluteUri + "/";
        return settings;
    }
}

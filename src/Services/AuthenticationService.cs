using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using UpdaterPDF.Models;

namespace UpdaterPDF.Services;

/// <summary>
/// Signs in, registers and checks the licence against the web portal. A session that the portal
/// accepted is stored for the current Windows user, encrypted with DPAPI, and is checked online
/// again at each start; while the portal cannot be reached, it runs offline for a limited time.
/// </summary>
internal sealed class AuthenticationService : IDisposable
{
    private const int OfflineDays = 7;

    private static readonly string SessionPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UpdaterPDF", "session.dat");

    private readonly HttpClient _http;

    public AuthenticationService()
    {
        ApiSettings settings = ApiSettings.Load();
        _http = new HttpClient { BaseAddress = new Uri(settings.BaseUrl), Timeout = TimeSpan.FromSeconds(settings.TimeoutSeconds) };
    }

    private static string L(string key, params object[] args) => Localization.Get(key, args);

    public async Task<AuthResult> LoginAsync(string userId, string password)
    {
        if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(password))
            return AuthResult.Fail(L("EnterCredentials"));

        userId = userId.Trim();
        var (answer, failure) = await PostAsync("api/login", new { userId, password, pcName = Environment.MachineName });
        if (answer is null) return AuthResult.Fail(L(failure!));
        return answer.Error switch
        {
            null => Accept(userId, answer, shouldExit: false),
            "too_many_attempts" => AuthResult.Fail(L("TooManyLogins")),
            "invalid_credentials" => AuthResult.Fail(L("InvalidLoginOrLicense")),
            var error => LicenseRefusal(error) ?? AuthResult.Fail(L("LoginError"))
        };
    }

    public async Task<RegistrationResult> RegisterAsync(string userId, string password, string name, string email)
    {
        var (answer, failure) = await PostAsync("api/register", new { userId, password, name, email });
        if (answer is null) return new(false, L(failure!));
        return answer.Error switch
        {
            null => new(true, ""),
            "invalid_fields" => new(false, string.IsNullOrWhiteSpace(answer.Message) ? L("RegisterCheck") : answer.Message),
            _ => new(false, L("RegisterError"))
        };
    }

    /// <summary>
    /// Runs at each start. With no stored session it fails without a message, and App asks for a
    /// sign-in; every other failure carries ShouldExit, since App shows the message only then.
    /// </summary>
    public async Task<AuthResult> RestoreAndValidateAsync()
    {
        if (!File.Exists(SessionPath)) return AuthResult.Fail("");
        var stored = ReadStoredSession();
        if (stored is null)
        {
            DeleteStoredSession();
            return Exit("LoginAgain");
        }
        if (stored.PcName != Environment.MachineName) return Exit("ComputerMismatch");

        var (answer, failure) = await PostAsync("api/session", new { stored.UserId, stored.SessionToken, stored.PcName });
        if (failure is "ServerUnavailable" or "ServerTimeout") return RunOffline(stored);
        if (answer is null) return Exit(failure!);
        return answer.Error is null
            ? Accept(stored.UserId, answer, shouldExit: true)
            : LicenseRefusal(answer.Error) ?? Exit("SessionExpired");
    }

    /// <summary>
    /// The uninstaller's call: frees this PC's place on the account (up to 3 PCs) and deletes the
    /// stored session. A portal that cannot be reached is ignored, so uninstalling never waits on it.
    /// </summary>
    public async Task CleanupForUninstallAsync()
    {
        if (ReadStoredSession() is { } stored)
            await PostAsync("api/uninstall", new { stored.UserId, stored.SessionToken, stored.PcName });
        DeleteStoredSession();
    }

    public void Dispose() => _http.Dispose();

    private static AuthResult Exit(string key) => AuthResult.Fail(L(key), shouldExit: true);

    /// <summary>
    /// An expired or inactive licence ends the program, at sign-in and at start alike.
    /// </summary>
    private static AuthResult? LicenseRefusal(string error) => error switch
    {
        "license_expired" => Exit("LicenseExpired"),
        "license_inactive" => Exit("LicenseInactive"),
        _ => null
    };

    private static AuthResult Accept(string userId, PortalAnswer answer, bool shouldExit)
    {
        if (string.IsNullOrEmpty(answer.SessionToken) || answer.ServerTimeUtc is not { } serverTime)
            return AuthResult.Fail(L("InvalidServerResponse"), shouldExit);

        var session = new AuthSession
        {
            UserId = userId,
            SessionToken = answer.SessionToken,
            PcName = Environment.MachineName,
            LicenseType = answer.LicenseType ?? "",
            LicenseName = answer.LicenseName ?? "",
            StartsAtUtc = answer.StartsAtUtc,
            ExpiresAtUtc = answer.ExpiresAtUtc,
            LastServerTimeUtc = serverTime,
            LastOnlineCheckUtc = DateTime.UtcNow
        };
        Directory.CreateDirectory(Path.GetDirectoryName(SessionPath)!);
        File.WriteAllBytes(SessionPath, ProtectedData.Protect(JsonSerializer.SerializeToUtf8Bytes(session), null, DataProtectionScope.CurrentUser));
        return AuthResult.Ok(session, "");
    }

    /// <summary>
    /// Offline use lasts 7 days after the last online check and never past the licence's end. A
    /// clock set back before that check would stretch it, so it is refused.
    /// </summary>
    private static AuthResult RunOffline(AuthSession session)
    {
        var now = DateTime.UtcNow;
        if (now < session.LastOnlineCheckUtc) return Exit("ClockRollback");
        var until = session.LastOnlineCheckUtc.AddDays(OfflineDays);
        if (session.ExpiresAtUtc is { } expires && expires < until) until = expires;
        if (until <= now) return Exit("OfflineExpired");

        session.IsOffline = true;
        return AuthResult.Ok(session, L("OfflineDays", (int)Math.Ceiling((until - now).TotalDays)));
    }

    private static AuthSession? ReadStoredSession()
    {
        // Anything that cannot be read or decrypted, or that holds no token, counts as no session.
        try
        {
            var session = JsonSerializer.Deserialize<AuthSession>(
                ProtectedData.Unprotect(File.ReadAllBytes(SessionPath), null, DataProtectionScope.CurrentUser));
            return string.IsNullOrEmpty(session?.SessionToken) ? null : session;
        }
        catch { return null; }
    }

    private static void DeleteStoredSession()
    {
        try { File.Delete(SessionPath); } catch { }
    }

    /// <summary>
    /// Posts the body as JSON and returns the portal's answer, a refusal included; when there is no
    /// answer that can be read, it returns the message key that says why instead.
    /// </summary>
    private async Task<(PortalAnswer? Answer, string? FailureKey)> PostAsync(string path, object body)
    {
        try
        {
            using var response = await _http.PostAsJsonAsync(path, body);
            var answer = await response.Content.ReadFromJsonAsync<PortalAnswer>();
            // A refusal must say why, and an acceptance must carry no error.
            return answer is not null && response.IsSuccessStatusCode == (answer.Error is null)
                ? (answer, null)
                : (null, "InvalidServerResponse");
        }
        catch (TaskCanceledException) { return (null, "ServerTimeout"); }
        catch (HttpRequestException) { return (null, "ServerUnavailable"); }
        catch (Exception ex) when (ex is JsonException or NotSupportedException) { return (null, "InvalidServerResponse"); }
    }

    /// <summary>
    /// The portal's JSON answer: Error names the reason of a refusal, and an accepted sign-in or
    /// session check carries the session fields.
    /// </summary>
    private sealed record PortalAnswer(string? Error, string? Message, string? SessionToken, string? LicenseType,
        string? LicenseName, DateTime? StartsAtUtc, DateTime? ExpiresAtUtc, DateTime? ServerTimeUtc);
}

namespace UpdaterPDF.Models;

/// <summary>
/// A signed-in session: the licence that MainWindow shows, and what is needed to restore the
/// sign-in at the next start. It is stored encrypted for the current Windows user.
/// </summary>
public sealed class AuthSession
{
    public string UserId { get; set; } = "";
    public string SessionToken { get; set; } = "";
    public string PcName { get; set; } = "";

    /// <summary>"trial" for the free trial.</summary>
    public string LicenseType { get; set; } = "";
    public string LicenseName { get; set; } = "";
    public DateTime? StartsAtUtc { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }

    /// <summary>The portal's clock at the last online check.</summary>
    public DateTime LastServerTimeUtc { get; set; }

    /// <summary>This PC's clock at the last online check, which offline use is counted from.</summary>
    public DateTime LastOnlineCheckUtc { get; set; }
    public bool IsOffline { get; set; }
}

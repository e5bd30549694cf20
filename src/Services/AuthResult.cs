using UpdaterPDF.Models;

namespace UpdaterPDF.Services;

/// <summary>
/// The outcome of a sign-in or a restore. ShouldExit marks a failure whose message must be shown
/// before anything else happens.
/// </summary>
internal sealed record AuthResult(bool Success, bool ShouldExit, string Message, AuthSession? Session)
{
    public static AuthResult Ok(AuthSession session, string message) => new(true, false, message, session);

    public static AuthResult Fail(string message, bool shouldExit = false) => new(false, shouldExit, message, null);
}

internal sealed record RegistrationResult(bool Success, string Message);

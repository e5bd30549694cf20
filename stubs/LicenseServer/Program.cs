// A stand-in for the UpdaterPDF web portal, so that the program can be started without it. It
// keeps no accounts: it accepts a registration that carries all four fields, refuses every sign-in
// and session check as a wrong ID or no licence, and accepts the uninstall call. It answers the
// paths and JSON names that AuthenticationService uses.
var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/api/register", (Registration registration) =>
    new[] { registration.UserId, registration.Password, registration.Name, registration.Email }.Any(string.IsNullOrWhiteSpace)
        ? Results.BadRequest(new { error = "invalid_fields" })
        : Results.Ok(new { }));
Func<IResult> refuse = () => Results.Json(new { error = "invalid_credentials" }, statusCode: StatusCodes.Status401Unauthorized);
app.MapPost("/api/login", refuse);
app.MapPost("/api/session", refuse);
app.MapPost("/api/uninstall", () => Results.Ok(new { }));

app.Run();

internal sealed record Registration(string? UserId, string? Password, string? Name, string? Email);

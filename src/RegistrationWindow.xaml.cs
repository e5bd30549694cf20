/*
 * Runs a registration dialog that checks the entered user ID, password, name, email and privacy
 * consent locally, then submits them through the authentication service. A click validates,
 * disables the form and awaits the request; when it returns, the password boxes are cleared. On
 * success the trimmed user ID is kept and the dialog closes with a true result; on failure the
 * message is shown and the form is re-enabled. Closing the window marks it closed and disposes the
 * service, so a late reply is ignored.
 */
using System.Diagnostics;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using UpdaterPDF.Services;

namespace UpdaterPDF;

public partial class RegistrationWindow : Window
{
    /// <summary>
    /// Accepts 4 to 30 ASCII letters, digits or underscores, so "ab_1" passes while "ab1" or
    /// "ab-12" fails.
    /// </summary>
    private static readonly Regex UserIdPattern = new("^[A-Za-z0-9_]{4,30}$", RegexOptions.CultureInvariant);
    private readonly AuthenticationService _authentication = new();
    /// <summary>
    /// Set only by the Closed handler; the awaited registration reads it before touching the dialog
    /// again.
    /// </summary>
    private bool _closed;

    public string RegisteredUserId { get; private set; } = "";

    public RegistrationWindow()
    {
        InitializeComponent();
        Closed += (_, _) =>
        {
            _closed = true;
            _authentication.Dispose();
        };
        Loaded += (_, _) => UserIdBox.Focus();
    }

    /// <summary>
    /// The handler is async void because event handlers must return void.
    /// </summary>
    private async void RegisterButton_Click(object sender, RoutedEventArgs e)
    {
        string? validationMessage = ValidateInput();
        if (validationMessage is not null)
        {
            MessageText.Text = validationMessage;
            return;
        }

        SetFormEnabled(false);
        MessageText.Text = Localization.Get("Registering");
        // Text fields are trimmed but the password is sent exactly as typed.
        RegistrationResult result = await _authentication.RegisterAsync(UserIdBox.Text.Trim(), PasswordBox.Password, NameBox.Text.Trim(), EmailBox.Text.Trim());
        // Cancel during the request closes the window, and a closed dialog takes no DialogResult.
        if (_closed) return;
        // Both password boxes are emptied whether registration succeeded or failed.
        PasswordBox.Clear();
        PasswordConfirmBox.Clear();
        if (result.Success)
        {
            RegisteredUserId = UserIdBox.Text.Trim();
            DialogResult = true;
            return;
        }

        MessageText.Text = result.Message;
        SetFormEnabled(true);
    }

    /// <summary>
    /// Checks run in order and return the first failure's localized message; null means every check
    /// passed.
    /// </summary>
    private string? ValidateInput()
    {
        if (!UserIdPattern.IsMatch(UserIdBox.Text.Trim()))
            return Localization.Get("InvalidUserId");
        // A password of exactly 10 characters passes.
        if (PasswordBox.Password.Length < 10)
            return Localization.Get("PasswordTooShort");
        if (PasswordBox.Password != PasswordConfirmBox.Password)
            return Localization.Get("PasswordMismatch");
        if (string.IsNullOrWhiteSpace(NameBox.Text))
            return Localization.Get("EnterName");
        // The MailAddress constructor throws on a malformed address, and any exception becomes the
        // invalid-email message.
        try { _ = new MailAddress(EmailBox.Text.Trim()); }
        catch { return Localization.Get("InvalidEmail"); }
        // IsChecked is a nullable bool, so unchecked and indeterminate both fail.
        return PrivacyConsentBox.IsChecked == true ? null : Localization.Get("PrivacyRequired");
    }

    private void SetFormEnabled(bool enabled)
    {
        UserIdBox.IsEnabled = PasswordBox.IsEnabled = PasswordConfirmBox.IsEnabled =
            NameBox.IsEnabled = EmailBox.IsEnabled = PrivacyConsentBox.IsEnabled = RegisterButton.IsEnabled = enabled;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    private void PrivacyPolicyButton_Click(object sender, RoutedEventArgs e)
    {
        Process.Start(new ProcessStartInfo
        {
            FileName = "https://portal.example/privacy.php",
            UseShellExecute = true
        });
    }
}

/*
 * Sign-in dialog that checks the account through AuthenticationService and hands back the session,
 * which the caller reads after ShowDialog returns true. A login starts from the button or from
 * Enter in the password box. It then closes the dialog with a session, shuts the whole application
 * down on a fatal result, or shows the message and allows another try.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UpdaterPDF.Models;
using UpdaterPDF.Services;

namespace UpdaterPDF;

public partial class LoginWindow : Window
{
    public AuthSession? Session { get; private set; }
    private readonly AuthenticationService _authentication = new();
    /// <summary>
    /// Set when the window closes, so that a login still awaiting the server skips every UI update
    /// once it resumes.
    /// </summary>
    private bool _closed;

    public LoginWindow()
    {
        InitializeComponent();
        ComputerNameText.Text = Localization.Get("RegisteredPc", System.Environment.MachineName);
        Closed += (_, _) =>
        {
            _closed = true;
            _authentication.Dispose();
        };
        Loaded += (_, _) => UserIdBox.Focus();
    }

    private void RegisterButton_Click(object sender, RoutedEventArgs e)
    {
        var registration = new RegistrationWindow { Owner = this };
        if (registration.ShowDialog() == true)
        {
            UserIdBox.Text = registration.RegisteredUserId;
            PasswordBox.Clear();
            MessageText.Text = Localization.Get("RegistrationDone");
            PasswordBox.Focus();
        }
    }

    private async void LoginButton_Click(object sender, RoutedEventArgs e) => await LoginAsync();

    private async void PasswordBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        e.Handled = true;
        await LoginAsync();
    }

    private async Task LoginAsync()
    {
        // The disabled button doubles as an in-flight flag, so pressing Enter during a request
        // cannot start a second login.
        if (!LoginButton.IsEnabled) return;
        LoginButton.IsEnabled = false;
        MessageText.Text = Localization.Get("CheckingLicense");
        var result = await _authentication.LoginAsync(UserIdBox.Text, PasswordBox.Password);
        // Closing the window during the request leaves nothing to update, and a closed dialog
        // takes no DialogResult.
        if (_closed) return;
        PasswordBox.Clear();

        if (result.Success && result.Session is not null)
        {
            Session = result.Session;
            DialogResult = true;
            return;
        }

        // Shutdown is called directly because App runs in explicit-shutdown mode while this dialog
        // is open, so closing the dialog alone would not end the application.
        if (result.ShouldExit)
        {
            MessageBox.Show(result.Message, Localization.Get("LicenseTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
            Application.Current.Shutdown();
            return;
        }

        MessageText.Text = result.Message;
        LoginButton.IsEnabled = true;
        PasswordBox.Focus();
    }
}

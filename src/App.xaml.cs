/*
 * Starts the application either as an uninstall helper or as the editor. With the cleanup switch
 * it runs the authentication service's uninstall cleanup and exits. Otherwise it restores a saved
 * login, falls back to the login dialog, and opens the main window with the resulting session.
 * Strings are applied before anything is shown so that every message box gets localized text.
 */
using System;
using System.Linq;
using System.Windows;
using UpdaterPDF.Services;

namespace UpdaterPDF;

public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Localization.Apply();
        // Keeps the app alive while message boxes and the login dialog come and go before a main
        // window exists; under the default mode, closing the login dialog would end the
        // application.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // The comparison ignores case, so any casing of the switch selects the cleanup path.
        if (e.Args.Any(arg => string.Equals(arg, "--uninstall-cleanup", StringComparison.OrdinalIgnoreCase)))
        {
            try
            {
                using var cleanup = new AuthenticationService();
                await cleanup.CleanupForUninstallAsync();
            }
            catch
            {
                // A failed cleanup must not end the uninstall with a crash dialog.
            }
            finally
            {
                Shutdown();
            }

            return;
        }

        try
        {
            using var authentication = new AuthenticationService();
            var result = await authentication.RestoreAndValidateAsync();
            if (!result.Success)
            {
                if (result.ShouldExit && !string.IsNullOrWhiteSpace(result.Message))
                {
                    MessageBox.Show(result.Message, Localization.Get("LicenseTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                var login = new LoginWindow();
                var accepted = login.ShowDialog() == true;
                if (!accepted)
                {
                    Shutdown();
                    return;
                }

                // The dialog sets DialogResult to true only after it stores Session, so the
                // null-forgiving access holds.
                result = AuthResult.Ok(login.Session!, "");
            }

            var session = result.Session ?? throw new InvalidOperationException(Localization.Get("EnterCredentials"));

            var window = new MainWindow(session);
            MainWindow = window;
            window.Show();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            if (!string.IsNullOrWhiteSpace(result.Message))
            {
                MessageBox.Show(result.Message, Localization.Get("OfflineTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(Localization.Get("StartupFailed") + "\n\n" + ex.Message, "UpdaterPDF", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }
}

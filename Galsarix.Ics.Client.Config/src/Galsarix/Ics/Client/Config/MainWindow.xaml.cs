/*
 * Configures and controls a Windows service from a WPF window: it saves a username, password and
 * description to UserAccount.config beside the assembly, checks them by opening a server session,
 * and starts or stops the service. OnInitialized picks the service, loads saved values and starts
 * a one-second timer that keeps the start and stop buttons in step with the service status. The
 * ServiceController and the configuration path are set there and then shared by the click
 * handlers.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Core.Server;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.ServiceContracts.Exceptions;
using System.Threading;
using System.ServiceProcess;
using Directory = System.IO.Directory;

namespace Galsarix.Ics.Client.Config;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Get-only, so only the constructor can change it; it stays false unless the app settings hold
    /// a DebugMode key.
    /// </summary>
    private bool DebugMode { get; } = false;

    public MainWindow()
    {
        InitializeComponent();

        // Sets both the formatting and UI culture of this thread to nb-NO before any text is
        // assigned below; Language passes the same culture name to WPF, which uses it when
        // formatting bindings.
        System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("nb-NO");

        Language =
            System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);


        Title = Translations.IcsClientProductName + " – " + Environment.MachineName;
        lblUsername.Content = Translations.Name + ": ";
        lblPassword.Content = Translations.Password + ": ";
        lblDescription.Content = Translations.Description + ": ";
        btnSave.Content = Translations.Save;
        btnTest.Content = Translations.Test;
        btnStartService.Content = Translations.StartService;
        btnStopService.Content = Translations.StopService;

        var appSettings = ConfigurationManager.AppSettings;

        // HasKeys is false for an empty section, so missing settings leave DebugMode false and the
        // debug buttons hidden.
        if (appSettings.HasKeys() && appSettings.AllKeys.Contains("DebugMode"))
        {
            DebugMode = appSettings.Get("DebugMode").ToBoolean();
        }

        if (DebugMode)
        {
            btnStartServiceDebugging.Visibility = Visibility.Visible;
            btnStartServiceConsole.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Returns the first candidate that holds the file: this assembly's folder, then the service
    /// project's Bin/Release folder three levels up, e.g. from C:\a\b\c\d that is
    /// C:\a\Galsarix.Ics.Client.Service\Bin\Release; throws if neither does.
    /// </summary>
    private string GetServiceExecutablePath()
    {
        var fileName = "Galsarix.Ics.Client.Service.exe";

        var binDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;

        var paths = new[]
        {
            binDirectory,

            // debugging
            Path.Combine(binDirectory, "..", "..", "..", "Galsarix.Ics.Client.Service", "Bin", "Release")
        };

        string? executablePath = null;


        foreach (var path in paths)
        {
            var p = Path.Combine(path, fileName);

            if (!File.Exists(p))
                continue;

            executablePath = p;
            break;
        }

        return executablePath ?? throw new Exception("Could not find " + fileName);
    }

    /// <summary>
    /// Timer callback on a thread-pool thread: Refresh reloads the cached Status, and
    /// Dispatcher.Invoke moves the button update to the UI thread, the only thread allowed to touch
    /// the buttons.
    /// </summary>
    private void UpdateServiceButtons(object? state)
    {
        _serviceController.Refresh();


        Dispatcher.Invoke(UpdateButtonsGui);
    }

    private void UpdateButtonsGui()
    {
        // A pending status such as StartPending or StopPending disables both buttons until the
        // service settles.
        btnStartService.IsEnabled = _serviceController.Status == ServiceControllerStatus.Stopped;
        btnStopService.IsEnabled = _serviceController.Status == ServiceControllerStatus.Running;
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);


        var binDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
        // Save depends on this path being set here, since it writes with the null check
        // suppressed.
        _configurationFile = Path.Combine(binDirectory, "UserAccount.config");


        // Check the service controller
        var services = System.ServiceProcess.ServiceController.GetServices().Select(s => s.ServiceName).ToList();

        // Prefers the service name melvilioIntegrationService when it is installed and otherwise
        // uses GalsarixIcsService. If neither exists, reading Status below throws.
        _serviceController = services.Contains("melvilioIntegrationService")
            ? new ServiceController("melvilioIntegrationService")
            : new ServiceController("GalsarixIcsService");

        // Same rule as UpdateButtonsGui, applied once so the buttons are right before the first
        // tick.
        btnStartService.IsEnabled = _serviceController.Status == ServiceControllerStatus.Stopped;
        btnStopService.IsEnabled = _serviceController.Status == ServiceControllerStatus.Running;


        // First tick one second after creation, then every second; the field keeps the timer
        // referenced while the window lives.
        _statusTimer = new Timer(UpdateServiceButtons, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));

        if (File.Exists(_configurationFile))
        {
            var configuration = Core.Configuration.Deserialize(_configurationFile);

            tbUsername.Text = configuration.Username;
            tbPassword.Password = configuration.Password;
            tbDescription.Text = configuration.Description;
        }
    }


    private string? _configurationFile;
    private ServiceController _serviceController = null!;
    private Timer _statusTimer = null!;


    /// <summary>
    /// Builds a new Configuration from the three fields and passes it to Serialize with the path
    /// set in OnInitialized; an exception from Serialize leaves the handler before the message box.
    /// </summary>
    private void button1_Click(object sender, RoutedEventArgs e)
    {
        // Save
        var username = tbUsername.Text;
        var password = tbPassword.Password;
        var description = tbDescription.Text;

        var configuration = new Core.Configuration
        {
            Username = username,
            Password = password,
            Description = description
        };

        Core.Configuration.Serialize(_configurationFile!, configuration);

        MessageBox.Show(Translations.ConfigurationSaved, Translations.IcsClientProductName, MessageBoxButton.OK,
            MessageBoxImage.Asterisk);
    }


    private void button2_Click(object sender, RoutedEventArgs e)
    {
        // Test
        var credentials = new ClientCredentials(tbUsername.Text, tbPassword.Password, Info.GetMachineId());

        var clientInformation = new ClientInformation()
        {
            ClientCredentials = credentials,
            ComputerName = Environment.MachineName,
            DomainName = Info.GetDomainName(),
            Version = typeof(Client.Core.Client).Assembly.GetName().Version!.ToString(3),
            EnvironmentVersion = Core.Client.DotNetEnvironmentVersion(),
            Description = tbDescription.Text + " (Configurator)",
            WindowsUserName = Info.GetWindowsUserName(),
            WindowsVersion = Environment.OSVersion.VersionString,
        };

        try
        {
            using var client = new SessionServiceClient();
            client.CreateSession(clientInformation);
            client.Close();

            MessageBox.Show(Translations.Succeeded, Translations.IcsClientProductName, MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
        }
        catch (Exception exception)
        {
            // Server faults carry an ExceptionDetail, so bad credentials are recognised by
            // comparing its type name string; any other failure shows the full exception text.
            var faultException = exception as FaultException<ExceptionDetail>;

            if (faultException is not null && faultException.Detail.Type == typeof(InvalidCredentialsException).FullName)
            {
                MessageBox.Show(Translations.AuthenticationInvalidUsernameOrPassword,
                    Translations.IcsClientProductName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);

                return;
            }

            MessageBox.Show(Translations.Failed + Environment.NewLine + exception, Translations.IcsClientProductName,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void btnStartService_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Start returns without waiting, so the button is disabled at once to block a second
            // click until the timer shows the new status.
            _serviceController.Start();
            btnStartService.IsEnabled = false;
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
        }
    }

    private void btnStopService_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Same pattern as start: the timer re-enables the buttons once Status changes.
            _serviceController.Stop();
            btnStopService.IsEnabled = false;
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
        }
    }

    private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Passes a fixed web address to Process.Start when the element is clicked.
        System.Diagnostics.Process.Start("https://vendor.example/");
    }

    private void btnStartServiceDebugging_Click(object sender, RoutedEventArgs e)
    {
        // Runs the service executable as a separate process with the /d switch; the button is
        // shown only in debug mode.
        System.Diagnostics.Process.Start(GetServiceExecutablePath(), "/d");
    }

    private void btnStartServiceConsole_Click(object sender, RoutedEventArgs e)
    {
        // Same launch with the /i switch.
        System.Diagnostics.Process.Start(GetServiceExecutablePath(), "/i");
    }
}

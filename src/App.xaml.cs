/*
 * Startup creates a file logger, loads configuration, builds the launcher's services and passes
 * them all to the main window, which it then shows. If any of that throws, the error is logged,
 * shown in a message box and the app exits with code -1. Three global handlers catch later
 * exceptions from the UI dispatcher, other threads and unobserved tasks. Each logs the exception
 * and passes it to one method that shows a crash-recovery dialog and then shuts down with -1.
 */
using System;
using System.Windows;
using ZalroZa.Models;
using ZalroZa.Services;

namespace ZalroZa
{
    public partial class App : Application
    {
        private FileLogger? _logger;
        private LauncherConfig? _config;
        private CrashRecoveryService? _crashRecoveryService;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Registering the code-pages provider lets later encoding lookups resolve legacy
            // Windows code pages that .NET does not provide by default.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            _logger = FileLogger.CreateDefault();
            _logger.Info("Launcher starting.");

            // The handlers are attached before any service is built. Exceptions these services
            // raise after startup, on any thread, then end in ShowRecoveryAndShutdown rather than
            // a bare crash.
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            try
            {
                var configService = new ConfigService(null, _logger);
                _config = configService.Load();
                _logger.Info("Configuration loaded successfully.");
                // If the configuration load throws, this field stays null, and
                // ShowRecoveryAndShutdown creates the service lazily instead.
                _crashRecoveryService = new CrashRecoveryService(_logger);

                var appLauncher = new AppLauncher(_logger);
                var headsetService = new UsbHeadsetService(_logger);
                var linkDetector = new LinkSessionDetector(_logger);
                var pinAuthService = new PinAuthService(_logger);
                var powerService = new PowerService(_logger);
                var launcherUpdater = new LauncherUpdateService(_config, _logger);
                var updateService = new SimulatorUpdateService(_config, _logger);
                var kioskShellService = new KioskShellService(new RegistryValueStore(), _logger);
                var kioskSetupReadinessService = new KioskSetupReadinessService();
                var kioskSetupStateService = new KioskSetupStateService(logger: _logger);

                var window = new MainWindow(
                    _config,
                    _logger,
                    configService,
                    appLauncher,
                    headsetService,
                    linkDetector,
                    pinAuthService,
                    powerService,
                    launcherUpdater,
                    updateService,
                    kioskShellService,
                    kioskSetupReadinessService,
                    kioskSetupStateService);

                MainWindow = window;
                window.Show();
            }
            catch (Exception ex)
            {
                _logger.Error("Startup failed.", ex);
                MessageBox.Show(
                    "The launcher could not start.\n\n" + ex.Message,
                    "AlnoTro Launcher",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Shutdown(-1);
            }
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            _logger?.Error("Unhandled UI exception.", e.Exception);
            // Marking the exception handled stops WPF's default process crash, so shutdown goes
            // through the recovery dialog instead.
            e.Handled = true;
            ShowRecoveryAndShutdown(e.Exception);
        }

        private void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and need not be an Exception, so a generic
            // exception stands in for logging and the dialog.
            Exception exception = e.ExceptionObject as Exception ?? new Exception("Unknown unhandled exception.");
            _logger?.Error("Unhandled non-UI exception.", exception);
            ShowRecoveryAndShutdown(exception);
        }

        private void OnUnobservedTaskException(object? sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            _logger?.Error("Unobserved task exception.", e.Exception);
            // SetObserved keeps the task exception from being escalated further after it has been
            // logged here.
            e.SetObserved();
            ShowRecoveryAndShutdown(e.Exception);
        }

        private void ShowRecoveryAndShutdown(Exception exception)
        {
            // Unobserved task and non-UI exceptions arrive on the finalizer or a worker thread, but
            // the dialog and Shutdown need the UI thread, so those calls are run there.
            if (!Dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the dialog has closed and shutdown has
                // been requested on the UI thread.
                Dispatcher.Invoke(() => ShowRecoveryAndShutdown(exception));
                return;
            }

            try
            {
                _crashRecoveryService ??= new CrashRecoveryService(_logger ?? FileLogger.CreateDefault());
                _crashRecoveryService.ShowRecoveryDialog(exception);
            }
            finally
            {
                // Running Shutdown in finally means the app still exits with -1 even if building
                // or showing the recovery dialog throws.
                Shutdown(-1);
            }
        }
    }
}

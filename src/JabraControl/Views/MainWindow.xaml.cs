using Taldaro.Engage.JabraControl.ViewModels.AppService;
using Microsoft.Win32;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace Taldaro.Engage.JabraControl.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts hidden and minimized with no taskbar entry, so the window never shows while it
        /// keeps the WPF dispatcher running for the device managers.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            ResizeMode = ResizeMode.CanMinimize;

            ShowInTaskbar = false;
            WindowState = WindowState.Minimized;

            Hide();

            // The logger must exist before the connection starts, or events logged during setup
            // are lost.
            SetupLogger();

            AppServiceManager.Instance.InitializeConnection();
        }

        public void SetupLogger()
        {
            bool isLoggingEnabled = true;

            try
            {
                // The dash before the extension is where Serilog inserts the date for daily files,
                // for example EngageApp-20240101.log.
                string logFilePath = Path.Combine(Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "Logs"), "EngageApp-.log");
                // The filter reads the captured flag on every event, so setting it to false
                // silences all output without rebuilding the logger.
                Log.Logger = new LoggerConfiguration()
                    .Filter.ByExcluding(_ => !isLoggingEnabled)
                    .MinimumLevel.Debug()
                        .WriteTo.File(logFilePath, restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] AppService: {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: (long)1024 * 1024 * 1024, // 1 GB
                        rollOnFileSizeLimit: true, // Roll the file over when it reaches the size limit
                        rollingInterval: RollingInterval.Day, // Roll the file over every day
                        shared: true, // Allow multiple instances of the logger to write to the same file
                        retainedFileCountLimit: 31) // Keep up to 1 month
                    .CreateLogger();
            }
            catch (Exception)
            {
                // Fail silently if we can't write the log file
            }
        }
    }
}

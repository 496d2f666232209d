/*
 * The launcher's main window: it shows the settings, the news and the progress, and hands each
 * control to the job behind it in App.Core. Errors are shown in a message box and logged, as App
 * does at start-up.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using App.Archives;
using App.Launcher;
using App.Strings;

namespace ScumLauncher
{
    public partial class MainWindow : Window
    {
        private LauncherSettings _settings = new();
        private UpdateManifest? _catalog;
        private string? _workFolder;

        public MainWindow()
        {
            InitializeComponent();
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            await RunAsync("Settings", () =>
            {
                DataContext = _settings = LauncherFiles.LoadSettings();
                GameRoots.ItemsSource = LauncherFiles.EnumerateGameRoots().ToList();
                return Task.CompletedTask;
            });
            await RunAsync("News", async () => News.ItemsSource = (await LauncherJobs.LoadNewsAsync(_settings))?.Items);
            await RunAsync("Catalog", CheckCatalogAsync);
        }

        private async void OnSave(object sender, RoutedEventArgs e) => await RunAsync("Settings", () =>
        {
            LauncherJobs.ApplySettings(_settings);
            return Task.CompletedTask;
        });

        private async void OnCatalog(object sender, RoutedEventArgs e) => await RunAsync("Catalog", CheckCatalogAsync);

        private async void OnSync(object sender, RoutedEventArgs e) => await RunAsync("Mods", SyncAsync);

        private async void OnPlay(object sender, RoutedEventArgs e)
        {
            PlayButton.IsEnabled = false;
            await RunAsync("Play", async () =>
            {
                if (_workFolder == null)
                    await SyncAsync();
                await GameSession.PlayAsync(_settings, _catalog!, _workFolder!, new Progress<string>(text => Status.Text = text), playing => Dispatcher.Invoke(() =>
                    WindowState = playing && _settings.MinimizeWhilePlaying ? WindowState.Minimized : WindowState.Normal));
            });
            PlayButton.IsEnabled = true;
        }

        private async void OnReport(object sender, RoutedEventArgs e) => await RunAsync("Report", async () =>
            MessageBox.Show("Report saved as " + await LauncherJobs.SendReportAsync(_settings, ReportText.Text)));

        /// <summary>
        /// Loads the catalog and, when it names a newer launcher, downloads that and hands over to
        /// its installer, which ends this launcher.
        /// </summary>
        private async Task CheckCatalogAsync()
        {
            _catalog = await LauncherJobs.RefreshCatalogAsync(_settings);
            Status.Text = "Catalog " + _catalog.Version;
            if (_catalog.LauncherUpdate != null && UpdateManager.IsNewerThanCurrent(_catalog.LauncherUpdate))
            {
                string package = await UpdateManager.GetPackageAsync(_catalog, new Progress<double>(percent => Progress.Value = percent));
                UpdateManager.RunInstaller(package, _catalog);
            }
        }

        private async Task SyncAsync()
        {
            if (_catalog == null)
                await CheckCatalogAsync();
            _workFolder = await LauncherJobs.SyncModsAsync(_settings, _catalog!, new Progress<string>(text => Status.Text = text),
                new Progress<TransferProgress>(transfer => Progress.Value = transfer.PercentComplete));
        }

        private static async Task RunAsync(string job, Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                LauncherFiles.AppendLog(job + " failed: " + ex.GetType().Name);
                MessageBox.Show(ex.Message, StringTable.Text077());
            }
        }
    }
}

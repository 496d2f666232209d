/*
 * Picks one startup path from the command line once the native component passes validation. A set
 * argument count plus a matching first argument selects a helper mode, which runs to completion
 * and ends the process with its own exit code. Any other arguments lead to the interactive path:
 * claim a named mutex, install the overlay, clean old files and show the main window. OnExit uses
 * the ownership flag set on that path.
 */
using System;
using System.Threading;
using System.Windows;
using App.Archives;
using App.Launcher;
using App.Strings;

namespace ScumLauncher
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays null in helper modes, since they return before it is created.
        /// </summary>
        private Mutex? _singleInstanceMutex;
        private bool _ownsSingleInstanceMutex;

        protected override void OnExit(ExitEventArgs e)
        {
            // True only when this process acquired the mutex. Releasing a mutex the thread does
            // not own throws, so release is skipped otherwise, while disposal always happens.
            if (_ownsSingleInstanceMutex)
            {
                _singleInstanceMutex?.ReleaseMutex();
            }

            _singleInstanceMutex?.Dispose();
            base.OnExit(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                NativeLoader.ValidateNativeLibrary();
            }
            catch (Exception ex)
            {
                // An empty argument list means a user started the launcher, so the error is shown;
                // helper invocations exit with code 11 silently.
                if (e.Args.Length == 0)
                {
                    MessageBox.Show(ex.Message, StringTable.Text077());
                }
                Shutdown(11);
                // Shutdown only queues the exit and does not stop this method, so each branch
                // returns to keep later modes and the main window from running.
                return;
            }

            if (e.Args.Length == 1 && e.Args[0] == StringTable.Text078())
            {
                Shutdown(0);
                return;
            }

            if (e.Args.Length == 7 && e.Args[0] == StringTable.Text079())
            {
                // Exactly seven arguments are required. The full array, first argument included,
                // goes to the updater, and its return value becomes the exit code.
                Shutdown(Updater.Run(e.Args));
                return;
            }

            if (e.Args.Length == 1 && e.Args[0] == StringTable.Text080())
            {
                try
                {
                    DokanInstaller.Install();
                    Shutdown(0);
                }
                catch (InstallerException ex)
                {
                    // A failed install lets the user choose to uninstall the driver. Yes leads to
                    // exit code 3010 on success or 1 on failure; No exits with 1.
                    if (MessageBox.Show(ex.Message + StringTable.Text081(), StringTable.Text082(), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            DokanInstaller.Uninstall();
                            MessageBox.Show(StringTable.Text083(), StringTable.Text082());
                            Shutdown(3010);
                        }
                        catch (Exception rebootEx)
                        {
                            MessageBox.Show(rebootEx.Message, StringTable.Text082());
                            Shutdown(1);
                        }
                    }
                    else
                    {
                        Shutdown(1);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringTable.Text084() + ex.Message, StringTable.Text077());
                    Shutdown(1);
                }
                return;
            }

            if (e.Args.Length == 5 && e.Args[0] == StringTable.Text085())
            {
                try
                {
                    // Both the process id and the creation-time ticks must parse; otherwise the
                    // thrown ArgumentException lands in the catch below and gives exit code 1.
                    if (!int.TryParse(e.Args[1], out var processId) || !long.TryParse(e.Args[2], out var initialCreationTimeUtcTicks))
                    {
                        throw new ArgumentException(StringTable.Text086());
                    }
                    // Blocks the startup thread until the task finishes, and its integer result
                    // becomes the process exit code.
                    Shutdown(DeferredInstaller.WaitForExitThenRun(processId, initialCreationTimeUtcTicks, e.Args[3], e.Args[4]).GetAwaiter().GetResult());
                }
                catch
                {
                    // Every failure in this mode, parsing included, exits with code 1 and shows no
                    // message.
                    Shutdown(1);
                }
                return;
            }

            // Helper modes have all returned above this point, so they never create or wait on the
            // single-instance mutex.
            base.OnStartup(e);

            // Mutex to prevent multiple launcher instances.
            _singleInstanceMutex = new Mutex(false, StringTable.Text087());

            try
            {
                // A zero timeout checks without waiting, and false means another process holds the
                // mutex.
                _ownsSingleInstanceMutex = _singleInstanceMutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex still passes ownership to this thread, so it counts as
                // acquired and OnExit will release it.
                _ownsSingleInstanceMutex = true;
            }

            if (!_ownsSingleInstanceMutex)
            {
                MessageBox.Show(StringTable.Text088());
                Shutdown();
                return;
            }
            
            try
            {
                OverlayInstaller.Install(null);
            }
            catch (Exception ex)
            {
                // Only the exception type name is logged, not its message.
                LauncherFiles.AppendLog(StringTable.Text089() + ex.GetType().Name);
                MessageBox.Show(StringTable.Text090(), StringTable.Text091(), MessageBoxButton.OK, MessageBoxImage.Warning);
                Shutdown();
                return;
            }

            // Runs only after the overlay installed without error.
            LauncherFiles.CleanupOldFiles(null);

            // Launch main window as the default action
            var main = new MainWindow();
            main.Show();
        }
    }
}

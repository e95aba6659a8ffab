/*
 * Drives the splash screen once the view has loaded. A timer raises Progress in steps of 20 while
 * the service restarts in the background and the update check runs. If no update dialog takes
 * over, the servers are fetched and the data step waits for progress to reach 80 and sets it to
 * 100. Only then does the main window switch to the home view on the UI thread.
 */
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IAppManager;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Models;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;

namespace gardaNix.ViewModel
{
    public class SplashViewModel : BaseViewModel, ISplashViewModel
    {
        public SplashViewModel(ISplashView view) : base(view)
        {
            View.OnLoaded += View_OnLoaded;
        }

        /// <summary>
        /// The update task's result gates the rest: false goes on to fetch data, true leaves the
        /// splash showing the update dialog. The progress updater and the service restart are not
        /// awaited and run alongside.
        /// </summary>
        private void View_OnLoaded(object sender, EventArgs e)
        {
            RunProgressUpdater();
            AssureServiceRunning();

            var updateTask = StartFetchingUpdates();
            updateTask.GetAwaiter().OnCompleted(() =>
            {
                if (!updateTask.Result)
                {
                    var dataTask = StartFetchingData().GetAwaiter();
                    dataTask.OnCompleted(() =>
                    {
                        ExecuteOnUIThread(() =>
                        {
                            ChangeMainChild<IHomeViewModel>();
                        });
                    });
                }
            });
        }
        /// <summary>
        /// Starts the named service only when it is stopped or stopping and waits up to 10 seconds
        /// for Running; any failure, including that wait timing out, is only written to the
        /// console.
        /// </summary>
        private void EnsureServiceRunning(string serviceName)
        {
            try
            {
                using (var svc = new System.ServiceProcess.ServiceController(serviceName))
                {
                    if (svc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped ||
                        svc.Status == System.ServiceProcess.ServiceControllerStatus.StopPending)
                    {
                        svc.Start();
                        svc.WaitForStatus(
                            System.ServiceProcess.ServiceControllerStatus.Running,
                            TimeSpan.FromSeconds(10));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Service '" + serviceName + "' start karte waqt error: " + ex.Message);
            }
        }

        private double progress;
        public double Progress
        {
            get => progress;
            set
            {
                progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }
        /// <summary>
        /// The app is hidden, Updater.exe is launched with the download URL, and the process exits,
        /// in that order.
        /// </summary>
        private void UpdateApp(string url)
        {
            IoC.Get<IAppManager>().Hide();
            ProcessHelper.ExecuteCommand("Updater.exe", url);
            ExitApp();
        }

        /// <summary>
        /// RestartService runs on a pool thread so the UI thread stays free while the service
        /// restarts.
        /// </summary>
        private async void AssureServiceRunning()
        {
            await Task.Run(() =>
            {
                ProcessHelper.RestartService(Constants.ServiceName);
            });
        }

        private async Task<bool> StartFetchingUpdates()
        {
            var update = await IoC.Get<IUpdateFetcher>().FetchUpdates();

            // No update info, or info without a URL, counts as no update.
            if (update?.Url == null)
            {
                return false;
            }

            if (update.Version > Constants.AppVersion)
            {
                // The dialog's result becomes this method's result; with Force set the Cancel
                // button is left out, so only Update is offered.
                return ShowDialog("Update Available!", update.Text,
                    new KeyValuePair<string, ICommand>("Update", new RelayCommand(() =>
                    {
                        UpdateApp(update.Url);
                    })),
                    update.Force ? null : new KeyValuePair<string, ICommand>("Cancel", null),
                    false);
            }
            return false;
        }

        private async Task StartFetchingData()
        {
            await IoC.Get<IServersFetcher>().GetAllServers();
            // Waiting for 80 keeps the splash up for the full progress run: the updater reaches 80
            // after about five seconds, so even a fast server fetch shows the splash at least that
            // long.
            while (Progress < 80)
            {
                await Task.Delay(500);
            }
            Progress = 100;
        }

        private async void RunProgressUpdater()
        {
            // Five one-second steps set Progress to 0, 20, 40, 60, then 80; 100 is only set by
            // StartFetchingData.
            for (int i = 0; i < 5; i++)
            {
                await Task.Delay(1000);
                Progress = i * 20;
            }
        }
    }
}

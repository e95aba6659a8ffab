using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.ViewModel;
using Forms = System.Windows.Forms;

namespace gardaNix.Views
{
    /// <summary>
    /// The main window: shows the active page and the notifications, and keeps the tray icon.
    /// </summary>
    public partial class MainWindow : Window, IMainView
    {
        private readonly Forms.NotifyIcon trayIcon = new Forms.NotifyIcon { Text = "gardaNix", Visible = true };
        private DispatcherTimer notificationTimer;

        public event EventHandler OnLoaded;
        public event CancelEventHandler OnWindowClosing;

        public MainWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => OnLoaded?.Invoke(this, e);
            Closed += (s, e) => trayIcon.Dispose();
            DataContextChanged += (s, e) =>
            {
                ViewModel.PropertyChanged += (o, a) =>
                {
                    if (a.PropertyName == nameof(MainViewModel.TrayIcon))
                    {
                        UpdateTrayIcon();
                    }
                };
                UpdateTrayIcon();
            };
            trayIcon.DoubleClick += (s, e) => ViewModel.ShowApp.Execute(null);
            trayIcon.ContextMenuStrip = new Forms.ContextMenuStrip();
            trayIcon.ContextMenuStrip.Items.Add("Show", null, (s, e) => ViewModel.ShowApp.Execute(null));
            trayIcon.ContextMenuStrip.Items.Add("Hide", null, (s, e) => ViewModel.HideApp.Execute(null));
            trayIcon.ContextMenuStrip.Items.Add("Close", null, (s, e) => ViewModel.CloseApp.Execute(null));
        }

        private MainViewModel ViewModel => (MainViewModel)DataContext;

        private void UpdateTrayIcon()
        {
            using (var stream = Application.GetResourceStream(new Uri("pack://application:,,," + ViewModel.TrayIcon)).Stream)
            {
                trayIcon.Icon = new System.Drawing.Icon(stream);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            OnWindowClosing?.Invoke(this, e);
        }

        public void ShowNotification(IView notification, int? timeout)
        {
            CloseNotification();
            NotificationHost.Content = notification;
            if (timeout.HasValue)
            {
                notificationTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                notificationTimer.Tick += (s, e) => CloseNotification();
                notificationTimer.Start();
            }
        }

        public void CloseNotification()
        {
            notificationTimer?.Stop();
            NotificationHost.Content = null;
        }
    }
}

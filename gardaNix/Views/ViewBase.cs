using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using gardaNix.Common.Interfaces.IViews;

namespace gardaNix.Views
{
    /// <summary>
    /// Base of the pages: loads the page's XAML and raises OnLoaded when WPF loads the page.
    /// </summary>
    public class ViewBase : UserControl, IView
    {
        public event EventHandler OnLoaded;

        public ViewBase()
        {
            (this as IComponentConnector)?.InitializeComponent();
            Loaded += (s, e) => OnLoaded?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Base of the modal dialogs: ShowDialog gives the value Close is called with; a self-closing
    /// dialog closes after three seconds.
    /// </summary>
    public class DialogWindowBase : Window, IDialogView
    {
        public event EventHandler OnLoaded;

        public DialogWindowBase()
        {
            (this as IComponentConnector)?.InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Loaded += (s, e) => OnLoaded?.Invoke(this, e);
        }

        public void SetOwner(IView owner)
        {
            if (owner is Window window && window.IsLoaded)
            {
                Owner = window;
            }
        }

        public bool? ShowDialog(bool selfClose)
        {
            if (selfClose)
            {
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                timer.Tick += (s, e) => { timer.Stop(); Close(false); };
                timer.Start();
            }
            return ShowDialog();
        }

        public void Close(bool isOk)
        {
            if (IsVisible)
            {
                DialogResult = isOk;
            }
        }
    }
}

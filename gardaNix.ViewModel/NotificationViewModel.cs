/*
 * Holds a notification's header and body and hands its own view to the main view for display,
 * optionally with a timeout, while Close asks the main view to remove it.
 */
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using System.Windows.Input;

namespace gardaNix.ViewModel
{
    public class NotificationViewModel : BaseViewModel, INotificationViewModel
    {
        #region "Constructors"

        public IMainView Main { get; set; }

        public NotificationViewModel(INotificationView view,
                                     IMainView mainView) : base(view)
        {
            Main = mainView;
        }

        #endregion

        #region "Public Methods"

        public string Header { get; set; }
        public string Body { get; set; }

        public ICommand Close => new RelayCommand(() =>
        {
            Main.CloseNotification();
        });

        #endregion

        /// <summary>
        /// The timeout is passed through as given; null leaves its handling to the main view.
        /// </summary>
        public void Show(int? timeout = null)
        {
            Main.ShowNotification(View, timeout);
        }
    }
}

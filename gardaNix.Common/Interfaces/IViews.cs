using System;
using System.ComponentModel;

namespace gardaNix.Common.Interfaces.IViews
{
    public interface IView
    {
        event EventHandler OnLoaded;
        object DataContext { get; set; }
    }

    public interface IMainView : IView
    {
        event CancelEventHandler OnWindowClosing;
        void ShowNotification(IView notification, int? timeout);
        void CloseNotification();
    }

    public interface ILoginView : IView
    {
        void SetPassword(string password);
        void ClearPassword();
    }

    public interface ISignupView : IView { }

    public interface ISplashView : IView { }

    public interface IHomeView : IView { }

    public interface IServersView : IView { }

    public interface IServersListView : IView { }

    public interface ICountriesView : IServersListView { }

    public interface IFavoriteServersView : IServersListView { }

    public interface IRecentServersView : IServersListView { }

    public interface ISearchableServersListView : IServersListView { }

    public interface IChangePasswordView : IView
    {
        void ClearAllPasswordFields();
    }

    public interface ISplitTunnellingView : IView
    {
        void Show();
        void Close();
        void DragMove();
    }

    public interface INotificationView : IView { }

    /// <summary>
    /// A modal dialog over its owner; ShowDialog gives the value that Close was called with.
    /// </summary>
    public interface IDialogView : IView
    {
        void SetOwner(IView owner);
        bool? ShowDialog(bool selfClose);
        void Close(bool isOk);
        void Hide();
    }

    public interface IFreeDialogView : IDialogView { }

    public interface IUpgradeAccountView : IDialogView { }
}

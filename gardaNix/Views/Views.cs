using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.ViewModel;

namespace gardaNix.Views
{
    public partial class SplashView : ISplashView { }

    public partial class HomeView : IHomeView { }

    public partial class ServersView : IServersView { }

    public partial class CountriesView : ICountriesView { }

    public partial class NotificationView : INotificationView { }

    public partial class DialogWindow : IDialogView { }

    public partial class FreeDialogWindow : IFreeDialogView { }

    public partial class UpgradeAccountWindow : IUpgradeAccountView { }

    /// <summary>
    /// One list for a group, the favourites, the recents and the search; the search's text filters it.
    /// </summary>
    public partial class ServersListView : IServersListView, IFavoriteServersView, IRecentServersView, ISearchableServersListView
    {
        public ServersListView()
        {
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is SearchableServersListViewModel search)
                {
                    search.PropertyChanged += (o, a) =>
                    {
                        var view = CollectionViewSource.GetDefaultView(List.ItemsSource);
                        if (a.PropertyName == nameof(search.SearchText) && view != null)
                        {
                            view.Filter = search.FilterServers;
                        }
                    };
                }
            };
        }
    }

    public partial class ChangePasswordView : IChangePasswordView
    {
        private ChangePasswordViewModel ViewModel => (ChangePasswordViewModel)DataContext;

        public void ClearAllPasswordFields()
        {
            CurrentPassword.Clear();
            NewPassword.Clear();
            ConfirmPassword.Clear();
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.CurrentPassword = CurrentPassword.Password;
            ViewModel.NewPassword = NewPassword.Password;
            ViewModel.ConfirmPassword = ConfirmPassword.Password;
        }
    }

    public partial class SplitTunnellingWindow : ISplitTunnellingView
    {
        public event EventHandler OnLoaded;

        public SplitTunnellingWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => OnLoaded?.Invoke(this, e);
        }
    }
}

using System.Windows;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.ViewModel;

namespace gardaNix.Views
{
    public partial class LoginView : ILoginView
    {
        public void SetPassword(string password)
        {
            if (PasswordBox.Password != (password ?? string.Empty))
            {
                PasswordBox.Password = password ?? string.Empty;
            }
        }

        public void ClearPassword() => PasswordBox.Clear();

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => ((LoginViewModel)DataContext).Password = PasswordBox.Password;
    }
}

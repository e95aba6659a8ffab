using System.ComponentModel;
using System.Windows;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.ViewModel;

namespace gardaNix.Views
{
    public partial class SignupView : ISignupView
    {
        public SignupView()
        {
            // The page is cleared by setting the passwords to null.
            DataContextChanged += (s, e) => ((INotifyPropertyChanged)e.NewValue).PropertyChanged += (o, a) =>
            {
                if (ViewModel.Password == null)
                {
                    Password.Clear();
                }
                if (ViewModel.ConfirmPassword == null)
                {
                    ConfirmPassword.Clear();
                }
            };
        }

        private SignupViewModel ViewModel => (SignupViewModel)DataContext;

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.Password = Password.Password;
            ViewModel.ConfirmPassword = ConfirmPassword.Password;
        }
    }
}

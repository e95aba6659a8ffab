using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;

namespace gardaNix.ViewModel
{
    public class SignupViewModel : BaseViewModel, ISignupViewModel
    {
        #region "Variables"

        private string email;
        private string password;
        private string confirmPassword;

        #endregion

        #region "Constructors"

        public SignupViewModel(ISignupView view) : base(view)
        {
        }

        #endregion

        #region "Properties"

        public string Email
        {
            get => email;
            set { email = value; OnPropertyChanged(); }
        }

        public string Password
        {
            get => password;
            set { password = value; OnPropertyChanged(); }
        }

        public string ConfirmPassword
        {
            get => confirmPassword;
            set { confirmPassword = value; OnPropertyChanged(); }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Two different passwords are refused before the API is asked; a new account goes back
        /// to sign-in.
        /// </summary>
        public async Task SignUpUser()
        {
            if (Password != ConfirmPassword)
            {
                ShowDialog("Sign Up Failed!", "Password and confirm password do not match.", new KeyValuePair<string, ICommand>("OK", null));
                return;
            }
            ShowLoader();
            var response = await IoC.Get<IServersFetcher>().SignUpUser(Email, Password);
            ExecuteOnUIThread(() =>
            {
                HideLoader();
                if (response?.Status == true)
                {
                    ShowDialog("Sign Up", response.Message, new KeyValuePair<string, ICommand>("OK", null));
                    ChangeMainChild<ILoginViewModel>();
                }
                else
                {
                    ShowDialog("Sign Up Failed!", response?.Message ?? "Sorry, we couldn't process your request. Please try again later.",
                        new KeyValuePair<string, ICommand>("OK", null));
                }
            });
        }

        #endregion

        #region "Commands"

        public ICommand SignUp => new RelayCommand(() => SignUpUser());

        public ICommand BackToLogin => new RelayCommand(() => ChangeMainChild<ILoginViewModel>());

        #endregion
    }
}

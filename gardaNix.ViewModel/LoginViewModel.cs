/*
 * Backs the sign-in screen. It holds the typed email and password and sends them to the server
 * fetcher when Authenticate runs. Then, on the UI thread, it either moves the main window to the
 * home view or shows a failure dialog. The password is pushed into the view on every set, and
 * after a successful sign-in it is cleared both in the view and here. A second command either
 * opens the signup view with its fields emptied or launches a web page.
 */
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;
using System.Threading.Tasks;
using System.Windows.Input;

namespace gardaNix.ViewModel
{
    public class LoginViewModel : BaseViewModel, ILoginViewModel
    {
        #region "Variables"

        private string email;
        private string password;
        private bool rememberMe;
        private bool isPasswordVisible;

        #endregion

        #region "Properties"

        private ILocalUserData LocalUserData { get; set; }

        #endregion

        #region "Constructors"

        public LoginViewModel(ILoginView view, ILocalUserData localUserData) : base(view)
        {
            LocalUserData = localUserData;
        }

        #endregion

        #region "Public Methods" 

        public string Email
        {
            get => email;
            set { email = value; OnPropertyChanged(); }
        }
        public string Password
        {
            get => password;
            // Each assignment is copied into the view through SetPassword before the change
            // notice, so setting it here, even to empty, also changes what the view shows.
            set { password = value; (View as ILoginView).SetPassword(password); OnPropertyChanged(); }
        }

        public bool RememberMe
        {
            get => rememberMe;
            set { rememberMe = value; OnPropertyChanged(); }
        }

        public bool IsPasswordHidden => !IsPasswordVisible;

        public bool IsPasswordVisible
        {
            get => isPasswordVisible;
            // IsPasswordHidden is computed, so it needs its own notice each time visibility flips.
            set { isPasswordVisible = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsPasswordHidden)); }
        }

        public async Task AuthenticateAndPopulateData()
        {
            ResponseRoot<UserData> response = await IoC.Get<IServersFetcher>().AuthenticateAndGetAllSevers(Email, Password);

            ExecuteOnUIThread(() =>
            {
                HideLoader();

                // Success is judged by whether local user data now holds user info, not by the
                // response. The response only supplies the failure text, and a fixed message is
                // used when it or its Message is null.
                if (LocalUserData.GetUserInfo() != null)
                {
                    ClearPassword();
                    ChangeMainChild<IHomeViewModel>();
                }
                else
                {
                    ShowDialog("Login Failed!",
                               response?.Message ?? "Sorry, we couldn't process your request. Please try again later or contact our support if the issue persists.",
                                new System.Collections.Generic.KeyValuePair<string, ICommand>("OK", null));
                }
            });
        }

        #endregion

        #region "Commands"
        
        public ICommand TogglePasswordVisibility => new RelayCommand(() => IsPasswordVisible = !IsPasswordVisible);

        /// <summary>
        /// The loader is shown here and hidden only inside the UI-thread callback of
        /// AuthenticateAndPopulateData; the command returns while that call's task is still
        /// running.
        /// </summary>
        public ICommand Authenticate => new RelayCommand(() =>
        {
            ShowLoader();
            AuthenticateAndPopulateData();
        });

        /// <summary>
        /// The view is cleared first, and the assignment below then also sends an empty password to
        /// the view through the setter.
        /// </summary>
        private void ClearPassword()
        {
            (View as ILoginView).ClearPassword();
            Password = string.Empty;
        }
                
        public ICommand OpenUrl => new RelayCommand<string>((type) =>
        {
            // Signup nulls the signup view model's three fields before switching to it. Any other
            // parameter opens a web page: "ForgotPass" picks the password reset page, and every
            // other value picks the purchase page.
            if (type == "Signup")
            {
                IoC.Get<ISignupViewModel>().Email = null;
                IoC.Get<ISignupViewModel>().Password = null;
                IoC.Get<ISignupViewModel>().ConfirmPassword = null;
                ChangeMainChild<ISignupViewModel>();
            }
            else
            {
                ProcessHelper.Launch(type == "ForgotPass" ? "https://www.vpnservice.example/password/reset" : "https://www.vpnservice.example/buy-vpn?device=windows", "");
            }

        });

        #endregion
    }
}

/*
 * Backs a change-password form with three bound string properties and two commands. The change
 * command checks that the two new values match and sends all three through IRemoteServers. It then
 * sorts the reply by its message text into a validation error, a success or a failure, each shown
 * in a dialog. On success the new password goes to ILocalUserData before the properties and the
 * view's fields are cleared. The close command asks the home view model to switch its child to
 * "Account".
 */
using System;
using System.Windows.Input;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IRemoteData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;

namespace gardaNix.ViewModel
{
    public class ChangePasswordViewModel : BaseViewModel, IChangePasswordViewModel
    {
        /// <summary>
        /// Both commands are created once here, so bindings see the same instances for the object's
        /// whole lifetime.
        /// </summary>
        public ChangePasswordViewModel(IChangePasswordView view) : base(view)
        {
            ChangePasswordCommand = new RelayCommand(ExecuteChangePassword);
            CloseCommand = new RelayCommand(ExecuteCloseForm);

        }

        private string confirmpassword;
        public string ConfirmPassword
        {
            get { return confirmpassword; }
            set
            {
                this.confirmpassword = value;
                OnPropertyChanged("ConfirmPassword");

            }
        }

        private string newpassword;
        public string NewPassword
        {
            get { return this.newpassword; }
            set
            {
                this.newpassword = value;
                OnPropertyChanged("NewPassword");

            }

        }
        private string currentpassword;

        public string CurrentPassword
        {
            get { return this.currentpassword; }
            set
            {
                this.currentpassword = value;
                OnPropertyChanged("CurrentPassword");

            }
        }
        /// <summary>
        /// Any exception while switching the home child becomes a generic error dialog instead of
        /// escaping the command.
        /// </summary>
        void ExecuteCloseForm()
        {
            try
            {
                IoC.Get<IHomeViewModel>().getChangeChild("Account");
            }
            catch (Exception ex)
            {
                ShowDialog("Error", "Something went wrong, please try again later.", null, null, true);
            }
        }

        public ICommand ChangePasswordCommand { get; }
        public ICommand CloseCommand { get; }



        /// <summary>
        /// async void because it is the RelayCommand's action; every failure, including a thrown
        /// remote call or a null message, ends in the catch below with the generic dialog.
        /// </summary>
        async void ExecuteChangePassword()

        {
            try
            {
                // String != compares values, so two nulls or two empty fields count as matching
                // and are passed on for the server to judge.
                if (NewPassword != ConfirmPassword)
                {
                    ShowDialog("Error", "New password and confirm password do not match.", null, null, true);
                    return;
                }
                var result = await IoC.Get<IRemoteServers>().ChnagePassword(CurrentPassword, NewPassword, ConfirmPassword);


                if (result != null)
                {
                    // Each known validation text, with or without its final period, is reported as
                    // an error and stops here, so none of these replies reaches the success test
                    // below.
                    if (result.Message.Contains("The current password field is required") || result.Message.Contains("The current password field is required.") || result.Message.Contains("The new password field is required") || result.Message.Contains("The new password field is required.") || result.Message.Contains("The confirm password field is required") || result.Message.Contains("The confirm password field is required.") || result.Message.Contains("The new password must be at least 8 characters.") || result.Message.Contains("The new password must be at least 8 characters") || result.Message.Contains("Incorrect current password.") || result.Message.Contains("Incorrect current password") || result.Message.Contains("The password must contain at least one uppercase letter, one lowercase letter, one number, and one special character.") || result.Message.Contains("The password must contain at least one uppercase letter, one lowercase letter, one number, and one special character"))
                    {
                        ShowDialog("Error", result.Message, null, null, true);
                        return;
                    }
                    // A reply counts as a success when its message contains "success" in any
                    // letter case, e.g. "Password changed successfully"; any other text is shown
                    // under an Error title.
                    bool changed = !string.IsNullOrEmpty(result.Message) &&
                           result.Message.IndexOf("success", StringComparison.OrdinalIgnoreCase) >= 0;
                    ShowDialog(changed ? "Success" : "Error", result.Message, null, null, true);
                    // The local copy is updated before NewPassword is cleared; in the other order
                    // SetPassword would store an empty string.
                    if (changed)
                    {
                        //clear all
                        IoC.Get<ILocalUserData>().SetPassword(NewPassword);
                        CurrentPassword = string.Empty;
                        NewPassword = string.Empty;
                        ConfirmPassword = string.Empty;
                        // Clearing the properties does not reach the view's own fields, so the
                        // view is asked to clear them as well when it implements
                        // IChangePasswordView.
                        if (View is IChangePasswordView changePasswordView)
                        {
                            changePasswordView.ClearAllPasswordFields();
                        }
                    }


                }
                else
                {
                    // A null reply from the remote call gets the same generic message as an
                    // exception.
                    ShowDialog("Error", "Something went wrong, please try again later.", null, null, true);
                }
            }
            catch (Exception ex)
            {
                ShowDialog("Error", "Something went wrong, please try again later.", null, null, true);

            }
        }



    }
}

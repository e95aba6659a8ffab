using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using gardaNix.Common.Enums;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDispatcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;

namespace gardaNix.ViewModel
{
    /// <summary>
    /// Base of every view model: binds itself to its view and gives the dialogs, navigation and
    /// UI-thread helpers that the view models share.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged, IViewModel
    {
        #region "Variables"

        private IViewModel activeChild;

        #endregion

        #region "Constructors"

        protected BaseViewModel(IView view)
        {
            View = view;
            View.DataContext = this;
        }

        #endregion

        #region "Properties"

        public event PropertyChangedEventHandler PropertyChanged;

        public IView View { get; }

        /// <summary>
        /// The page the main window shows.
        /// </summary>
        public IViewModel ActiveChild
        {
            get => activeChild;
            set { activeChild = value; OnPropertyChanged(); }
        }

        #endregion

        #region "Methods"

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void ExecuteOnUIThread(Action action) => IoC.Get<IDispatcher>().Invoke(action);

        /// <summary>
        /// Shows a modal dialog on the UI thread; true when its first button closed it.
        /// </summary>
        protected bool ShowDialog(string header, string body, KeyValuePair<string, ICommand>? button1, KeyValuePair<string, ICommand>? button2 = null, bool selfClose = false)
        {
            var result = false;
            ExecuteOnUIThread(() =>
            {
                var dialog = IoC.Get<IDialogViewModel>();
                dialog.Header = header;
                dialog.Body = body;
                dialog.Button1 = button1;
                dialog.Button2 = button2;
                result = dialog.Show(selfClose);
            });
            return result;
        }

        protected void ShowLoader() => IoC.Get<IMainViewModel>().IsLoading = true;

        protected void HideLoader() => IoC.Get<IMainViewModel>().IsLoading = false;

        /// <summary>
        /// Refreshes the page of type T and shows it in the main window.
        /// </summary>
        protected void ChangeMainChild<T>() where T : IViewModel
        {
            var child = IoC.Get<T>();
            child.Refresh();
            IoC.Get<IMainViewModel>().ActiveChild = child;
        }

        /// <summary>
        /// Ends the program at once, without the window's closing questions.
        /// </summary>
        protected void ExitApp() => Environment.Exit(0);

        /// <summary>
        /// Offers the upgrade stored at sign-in; a message, when given, replaces the offer's text.
        /// </summary>
        protected void ShowUpgradePopup(UpgradeClick upgradeClick, string message)
        {
            var offer = IoC.Get<ILocalMiscData>().GetUpgradeData()?.UpgradeServerData;
            ExecuteOnUIThread(() =>
            {
                var dialog = IoC.Get<IUpgradeAccountViewModel>();
                dialog.Header = offer?.Title;
                dialog.Body = string.IsNullOrEmpty(message) ? offer?.Text : message;
                dialog.UpgradeUrl = offer?.Url;
                dialog.AvailableFeatures = offer?.Features;
                dialog.Show();
            });
        }

        /// <summary>
        /// The protocol chosen on the UI, Default until one is chosen.
        /// </summary>
        protected virtual string GetSelectedProtocolOnUI()
            => IoC.Get<ILocalMiscData>().GetSelectedProtocol() ?? ProtocolUI.Default.ToString();

        public virtual void Reset() { }

        public virtual void Refresh() { }

        #endregion
    }
}

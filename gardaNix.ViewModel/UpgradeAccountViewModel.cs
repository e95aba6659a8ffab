/*
 * A dialog whose first button opens an upgrade page by passing UpgradeUrl to ProcessHelper.Launch.
 * The URL is read when the command runs, so it can be set after construction.
 */
using System.Windows.Input;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Models;

namespace gardaNix.ViewModel
{
    public class UpgradeAccountViewModel : DialogViewModel, IUpgradeAccountViewModel
    {
        public string UpgradeUrl { get; set; }
        public AvailableFeatures AvailableFeatures { get; set; }

        public UpgradeAccountViewModel(IUpgradeAccountView view, IMainViewModel mainViewModel) : base(view, mainViewModel)
        {
            Button1 = new System.Collections.Generic.KeyValuePair<string, ICommand>("", OpenUpgradeUrl);
        }

        /// <summary>
        /// Each read builds a new command; Button1 keeps the one made in the constructor.
        /// </summary>
        public ICommand OpenUpgradeUrl
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ProcessHelper.Launch(UpgradeUrl, "");
                });
            }
        }
    }
}

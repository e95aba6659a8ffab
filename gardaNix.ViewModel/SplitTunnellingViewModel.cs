/*
 * Manages the split-tunneling screen: an on/off switch and a list of executables kept through
 * ILocalMiscData. Changes reach a live VPN session through IHomeViewModel only when it reports
 * Connected, and the switch refuses to change during a connection. The switch is saved as soon as
 * it changes, but the app list is only saved when the window closes. RefreshProps raises change
 * notices for the switch, the list and the two derived flags after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using gardaNix.Common.Enums;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IViewModels;
using gardaNix.Common.Interfaces.IViews;
using gardaNix.Common.Models;
namespace gardaNix.ViewModel
{
    public partial class SplitTunnellingViewModel : BaseViewModel, ISplitTunnellingViewModel
    {
        private ILocalMiscData LocalData { get; set; }
        public ObservableCollection<TunnelingApp> AddedApps { get; set; } = new ObservableCollection<TunnelingApp>();

        public SplitTunnellingViewModel(ISplitTunnellingView view, ILocalMiscData localData) : base(view)
        {
            LocalData = localData;
            ApplySettingsFromLocalData();
        }

        /// <summary>
        /// Each read of these command properties builds a new RelayCommand; closing saves the list
        /// before closing the view.
        /// </summary>
        public ICommand CloseWindow => new RelayCommand(() =>
        {
            Save();
            (View as ISplitTunnellingView).Close();
        });

        public ICommand MoveWindow => new RelayCommand(() =>
        {
            (View as ISplitTunnellingView).DragMove();
        });

        /// <summary>
        /// Both flags treat a null list, as left by Reset, as having no apps.
        /// </summary>
        public bool AnyAppsAdded => AddedApps?.Any() == true;
        public bool NoAppsAdded => AddedApps?.Any() != true;
        public bool IsVpnDisconnected => IoC.Get<IHomeViewModel>().VpnStateUI == VpnStateUI.Disconnected;

        private bool isSplitTunnelingEnabled;
        public bool IsSplitTunnelingEnabled
        {
            get
            {
                return isSplitTunnelingEnabled;
            }
            set
            {
                // While connected the change is refused with a dialog and returns before saving or
                // raising notices.
                if (IoC.Get<IHomeViewModel>()?.VpnStateUI == VpnStateUI.Connected)
                {
                    ShowDialog("VPN Already Connected", "To use Split Tunneling, kindly first disconnect VPN", null, null, true);
                    return;
                }
                isSplitTunnelingEnabled = value;
                LocalData.SetSplitTunnellingStatus(IsSplitTunnelingEnabled);
                RefreshProps();
            }
        }

        public ICommand AddApp => new RelayCommand(() =>
        {
            // The picker is limited to .exe files and opens in Program Files; a null result
            // changes nothing.
            var info = IoC.Get<gardaNix.Common.Interfaces.IFileInfo.IFileDialog>()?.Launch("gardaNix", true, "Executable Files|*.exe", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            if (info != null)
            {
                // Comparing counts shows whether AddAppFromFile accepted the file. appCount is a
                // nullable int, so a null list gives null, and the first app added to the new list
                // (Count 1) still counts as a change.
                var appCount = AddedApps?.Count;
                AddAppFromFile(info);
                RefreshProps();
                // A refused app (a duplicate, or this app itself) is not applied to the connection.
                if (AddedApps.Count != appCount)
                {
                    ProcessAppIfVPNConnected(info.FilePath);
                }
            }
        });

        /// <summary>
        /// Refusals are checked in order: first an exact, case-sensitive path match with an app
        /// already in the list, then the running app's own path from Constants.AppPath. A new entry
        /// starts with IsSelected set.
        /// </summary>
        public void AddAppFromFile(gardaNix.Common.Interfaces.IFileInfo.IFileInfo fileInfo)
        {
            if (AddedApps == null)
            {
                AddedApps = new ObservableCollection<TunnelingApp>();
            }
            if (AddedApps.FirstOrDefault(x => x.CompleteExePath == fileInfo.FilePath) != null)
            {
                ShowAppAlreadyExists(fileInfo.FileDescription);
                return;
            }
            if (fileInfo.FilePath == Constants.AppPath)
            {
                ShowCantAddApp();
                return;
            }
            AddedApps.Add(new TunnelingApp()
            {
                Name = fileInfo.FileDescription,
                ImageSource = fileInfo.FileIcon,
                CompleteExePath = fileInfo.FilePath,
                IsSelected = true,
            });
        }

        /// <summary>
        /// Only a Connected session is updated; in any other state only the list changes.
        /// </summary>
        private static void ProcessAppIfVPNConnected(string filePath)
        {
            var homeViewModel = IoC.Get<IHomeViewModel>();
            if (homeViewModel.VpnStateUI == VpnStateUI.Connected)
            {
                homeViewModel.AddSplitTunnelingApplications(new string[] { filePath });
            }
        }

        /// <summary>
        /// The list is written as an array, or as null when Reset has cleared it.
        /// </summary>
        private void Save()
        {
            LocalData.SetSplitTunnelingApps(AddedApps?.ToArray());
        }

        private void ShowCantAddApp()
        {
            ShowDialog("Split Tunneling app cannot be added", "The running and the selected app cannot be same.",
                new KeyValuePair<string, ICommand>("OK", null),
                new KeyValuePair<string, ICommand>("", null), false);
        }

        private void ShowAppAlreadyExists(string appName)
        {
            ShowDialog("Split Tunneling app already added", $"{appName} already exists in Added apps.",
                new KeyValuePair<string, ICommand>("OK", null),
                new KeyValuePair<string, ICommand>("", null), false);
        }

        /// <summary>
        /// The app leaves the list first, then is removed by its path from a connected session.
        /// </summary>
        public ICommand DeleteApp => new RelayCommand<TunnelingApp>((app) =>
        {
            AddedApps.Remove(app);
            RefreshProps();
            RemoveIfVpnConnected(app);
        });

        /// <summary>
        /// IsSelected is read as it stands when the command runs: true adds the app's path to a
        /// connected session, false removes it.
        /// </summary>
        public ICommand AppCheckClicked => new RelayCommand<TunnelingApp>((app) =>
        {
            if (app.IsSelected)
            {
                ProcessAppIfVPNConnected(app.CompleteExePath);
            }
            else
            {
                RemoveIfVpnConnected(app);
            }
        });

        private static void RemoveIfVpnConnected(TunnelingApp app)
        {
            var homeViewModel = IoC.Get<IHomeViewModel>();
            if (homeViewModel.VpnStateUI == VpnStateUI.Connected)
            {
                homeViewModel.RemoveSplitTunnelingApplications(new string[] { app.CompleteExePath });
            }
        }
        private void RefreshProps()
        {
            OnPropertyChanged(nameof(IsSplitTunnelingEnabled));
            OnPropertyChanged(nameof(AddedApps));
            OnPropertyChanged(nameof(AnyAppsAdded));
            OnPropertyChanged(nameof(NoAppsAdded));
        }

        /// <summary>
        /// Setting the switch goes through its setter, so while connected it keeps its value and
        /// the dialog shows. The list is dropped to null, which the add path and the flags handle.
        /// </summary>
        public override void Reset()
        {
            IsSplitTunnelingEnabled = false;
            AddedApps = null;
            RefreshProps();
        }
    }
}

using System.Collections.ObjectModel;
using gardaNix.Common.Models;

namespace gardaNix.ViewModel
{
    public partial class SplitTunnellingViewModel
    {
        /// <summary>
        /// Takes the saved status and apps; the field is set directly, so loading asks nothing of
        /// the VPN state.
        /// </summary>
        private void ApplySettingsFromLocalData()
        {
            isSplitTunnelingEnabled = LocalData.GetSplitTunnellingStatus();
            AddedApps = new ObservableCollection<TunnelingApp>(LocalData.GetSplitTunnelingApps());
        }
    }
}

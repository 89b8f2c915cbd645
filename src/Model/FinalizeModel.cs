using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalmeTec.Model
{
    /// <summary>
    /// The finalize jobs chosen, on the command line or bound to the Finalize page.
    /// </summary>
    public class FinalizeModel : INotifyPropertyChanged
    {
        private bool _ngen, _sideBySideComponentCleanup, _compact, _diskCleanUp, _clearSystemEventLogs, _disableSuperfetch,
            _cleanDefaultUserProfile, _sdelete, _lgpo, _clearKMSSetting, _flushDNSCache, _releaseIPAddress, _stopService;

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set(ref bool field, bool value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public bool NGEN { get => _ngen; set => Set(ref _ngen, value); }
        public bool SideBySideComponentCleanup { get => _sideBySideComponentCleanup; set => Set(ref _sideBySideComponentCleanup, value); }
        public bool Compact { get => _compact; set => Set(ref _compact, value); }
        public bool DiskCleanUp { get => _diskCleanUp; set => Set(ref _diskCleanUp, value); }
        public bool ClearSystemEventLogs { get => _clearSystemEventLogs; set => Set(ref _clearSystemEventLogs, value); }
        public bool DisableSuperfetch { get => _disableSuperfetch; set => Set(ref _disableSuperfetch, value); }
        public bool CleanDefaultUserProfile { get => _cleanDefaultUserProfile; set => Set(ref _cleanDefaultUserProfile, value); }
        public bool Sdelete { get => _sdelete; set => Set(ref _sdelete, value); }
        public bool LGPO { get => _lgpo; set => Set(ref _lgpo, value); }
        public bool ClearKMSSetting { get => _clearKMSSetting; set => Set(ref _clearKMSSetting, value); }
        public bool FlushDNSCache { get => _flushDNSCache; set => Set(ref _flushDNSCache, value); }
        public bool ReleaseIPAddress { get => _releaseIPAddress; set => Set(ref _releaseIPAddress, value); }
        public bool StopService { get => _stopService; set => Set(ref _stopService, value); }

        public void EnableAllOptions()
        {
            SetAll(true);
        }

        public void DisableAllOptions()
        {
            SetAll(false);
        }

        /// <summary>
        /// The twelve jobs the command line numbers 0 to 11; StopService is chosen on its own.
        /// </summary>
        private void SetAll(bool value)
        {
            NGEN = SideBySideComponentCleanup = Compact = DiskCleanUp = ClearSystemEventLogs = DisableSuperfetch = value;
            CleanDefaultUserProfile = Sdelete = LGPO = ClearKMSSetting = FlushDNSCache = ReleaseIPAddress = value;
        }
    }
}

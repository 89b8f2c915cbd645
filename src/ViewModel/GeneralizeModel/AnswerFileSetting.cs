using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace RalmeTec.ViewModel.GeneralizeModel
{
    /// <summary>
    /// The settings the generalize answer file takes, bound to the Generalize page. An empty
    /// string leaves the setting out of the answer file. AutoRestart is not written to the answer
    /// file: it chooses a restart or a shutdown once generalize is done.
    /// </summary>
    public class AnswerFileSetting : INotifyPropertyChanged
    {
        private const string TimeZoneKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\TimeZoneInformation";
        private const string SystemLocaleKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Nls\Locale";
        private const string KeyboardLayoutKey = @"HKEY_CURRENT_USER\Keyboard Layout\Preload";

        private string _timeZone = string.Empty, _inputLocale = string.Empty, _systemLocale = string.Empty,
            _userName = string.Empty, _adminPassword = string.Empty;
        private bool _autoLogon, _copyProfile, _autoRestart;

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A Windows time zone name, such as "Pacific Standard Time".
        /// </summary>
        public string TimeZone { get => _timeZone; set => Set(ref _timeZone, value); }

        /// <summary>
        /// A culture name, such as "en-US"; its default keyboard is used.
        /// </summary>
        public string InputLocale { get => _inputLocale; set => Set(ref _inputLocale, value); }

        /// <summary>
        /// A culture name, used as the system locale and as the user locale.
        /// </summary>
        public string SystemLocale { get => _systemLocale; set => Set(ref _systemLocale, value); }

        public bool AutoLogon { get => _autoLogon; set => Set(ref _autoLogon, value); }

        /// <summary>
        /// The account that logs on automatically.
        /// </summary>
        public string UserName { get => _userName; set => Set(ref _userName, value); }

        /// <summary>
        /// The administrator's password, also the password of the automatic logon.
        /// </summary>
        public string AdminPassword { get => _adminPassword; set => Set(ref _adminPassword, value); }

        public bool CopyProfile { get => _copyProfile; set => Set(ref _copyProfile, value); }

        public bool AutoRestart { get => _autoRestart; set => Set(ref _autoRestart, value); }

        /// <summary>
        /// Fills this object with this machine's current settings, as Windows records them in the
        /// registry, and the current user; the profile is copied, nothing else is switched on.
        /// </summary>
        public AnswerFileSetting GenerateAnswerFileSetting()
        {
            // TimeZoneKeyName may carry garbage after a terminating NUL.
            TimeZone = (Registry.GetValue(TimeZoneKey, "TimeZoneKeyName", null) as string ?? string.Empty).Split('\0')[0].Trim();
            SystemLocale = GetCultureName(Registry.GetValue(SystemLocaleKey, string.Empty, null) as string);
            InputLocale = GetCultureName(Registry.GetValue(KeyboardLayoutKey, "1", null) as string);
            UserName = Environment.UserName;
            AdminPassword = string.Empty;
            AutoLogon = false;
            CopyProfile = true;
            AutoRestart = false;
            return this;
        }

        /// <summary>
        /// The culture of a locale or keyboard layout id as Windows writes it ("00000409"): its
        /// low word is the language id. Empty when there is none.
        /// </summary>
        private static string GetCultureName(string hexId)
        {
            if (!int.TryParse(hexId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int id))
            {
                return string.Empty;
            }
            try
            {
                return new CultureInfo(id & 0xFFFF).Name;
            }
            catch (CultureNotFoundException)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Debug, "No culture for locale id " + hexId);
                return string.Empty;
            }
        }
    }
}

namespace RalmeTec.ViewModel.GeneralizeModel
{
    /// <summary>
    /// The answer file settings the -mdtg command line gives as JSON, for example
    /// {"TimeZone":"Pacific Standard Time","InputLocale":"en-US","SystemLocale":"en-US",
    /// "AutoLogon":true,"UserName":"Administrator","AdminPassword":"...","CopyProfile":true}.
    /// A setting left out keeps this machine's current value.
    /// </summary>
    public class SimpleAnswerFileSetting
    {
        public string TimeZone { get; set; }
        public string InputLocale { get; set; }
        public string SystemLocale { get; set; }
        public bool? AutoLogon { get; set; }
        public string UserName { get; set; }
        public string AdminPassword { get; set; } = string.Empty;
        public bool? CopyProfile { get; set; }

        public AnswerFileSetting GetAnswerFileSetting()
        {
            AnswerFileSetting setting = new AnswerFileSetting().GenerateAnswerFileSetting();
            setting.TimeZone = TimeZone ?? setting.TimeZone;
            setting.InputLocale = InputLocale ?? setting.InputLocale;
            setting.SystemLocale = SystemLocale ?? setting.SystemLocale;
            setting.AutoLogon = AutoLogon ?? setting.AutoLogon;
            setting.UserName = UserName ?? setting.UserName;
            setting.AdminPassword = AdminPassword ?? string.Empty;
            setting.CopyProfile = CopyProfile ?? setting.CopyProfile;
            return setting;
        }
    }
}

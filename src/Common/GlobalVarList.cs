namespace RalmeTec.Common
{
    /// <summary>
    /// Members are explicit indexes; renumbering them shifts every lookup that uses them.
    /// </summary>
    enum GlobalVarList
    {
        globalVarList = 0,          //Set variable index
        lastRebootId = 1,           //This one is used, it contains the last run command that required a reboot
        autoLogin = 2,              //Windows autologin value
        alUserName = 3,             //Windows autologin username
        alPassword = 4              //Windows autologin password
    }
}

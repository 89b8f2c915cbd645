// Stand-in for System.Management.ConnectionOptions and its ImpersonationLevel and
// AuthenticationLevel (WMI). The stand-in host is local and checks no credentials.
namespace System.Management
{
    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }

        public AuthenticationLevel Authentication { get; set; }

        public bool EnablePrivileges { get; set; }

        public string Username { get; set; }

        public string Password { private get; set; }
    }

    public enum ImpersonationLevel
    {
        Default = 0,
        Anonymous = 1,
        Identify = 2,
        Impersonate = 3,
        Delegate = 4
    }

    public enum AuthenticationLevel
    {
        Unchanged = -1,
        Default = 0,
        None = 1,
        Connect = 2,
        Call = 3,
        Packet = 4,
        PacketIntegrity = 5,
        PacketPrivacy = 6
    }
}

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
        Impersonate = 3
    }

    public enum AuthenticationLevel
    {
        Default = 0
    }
}

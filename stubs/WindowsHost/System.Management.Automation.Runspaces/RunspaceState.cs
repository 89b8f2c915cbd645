// Stand-in for System.Management.Automation.Runspaces.RunspaceState (PowerShellStandard.Library).
// The Template Management page's code-behind (src/View/Configuration) imports this namespace without
// naming any of its types; this one real type makes the namespace exist so that its using compiles.
namespace System.Management.Automation.Runspaces
{
    public enum RunspaceState
    {
        BeforeOpen = 0
    }
}

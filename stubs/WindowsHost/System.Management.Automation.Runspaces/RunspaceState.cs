// Stand-in for System.Management.Automation.Runspaces.RunspaceState (PowerShellStandard.Library).
// src/View/Configuration/TemplateManagement.StepActions.xaml.cs imports this namespace without naming any
// of its types; this one real type makes the namespace exist so that its using compiles.
namespace System.Management.Automation.Runspaces
{
    public enum RunspaceState
    {
        BeforeOpen = 0
    }
}

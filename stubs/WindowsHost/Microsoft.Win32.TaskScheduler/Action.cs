// Stand-in for Microsoft.Win32.TaskScheduler.Action and ExecAction (TaskScheduler package): a
// task's action; the stand-in runs an ExecAction's program with its arguments through /bin/sh.
namespace Microsoft.Win32.TaskScheduler
{
    public abstract class Action
    {
        internal Action()
        {
        }
    }

    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        internal string Path { get; }

        internal string Arguments { get; }

        internal string WorkingDirectory { get; }
    }
}

using RalmeTec.LocalTemplate;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace RalmeTec.CloudTemplate
{
    /// <summary>
    /// The public template repositories' addresses, one a line in config.txt
    /// (LocalTemplateManager.GetConfigFilePath). InitRepository reads them in the background;
    /// resetEvent is set once they are read, whether or not the file exists.
    /// </summary>
    public static class RepositoryManager
    {
        public static readonly ManualResetEvent resetEvent = new ManualResetEvent(false);

        private static List<string> _repositories = new List<string>();

        public static void InitRepository()
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    string configFile = LocalTemplateManager.GetConfigFilePath();
                    if (File.Exists(configFile))
                    {
                        _repositories = File.ReadAllLines(configFile).Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
                    }
                }
                catch (IOException ex)
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, ex);
                }
                finally
                {
                    resetEvent.Set();
                }
            });
        }

        public static List<string> GetConfigRepositories()
        {
            return new List<string>(_repositories);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RalmeTec.LocalTemplate;
using RalmeTec.Properties;

namespace WebServices
{
    /// <summary>
    /// The public template repositories, in the order they are tried: the lines of config.txt
    /// (LocalTemplateManager.GetConfigFilePath), or the configured default repository when there
    /// is no such file or it names none. InitRepository loads the list in the background and sets
    /// resetEvent once it is there.
    /// </summary>
    public static class RepositoryManager
    {
        public static readonly ManualResetEvent resetEvent = new ManualResetEvent(false);

        private static List<string> repositories = new List<string>();

        public static void InitRepository()
        {
            resetEvent.Reset();
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    repositories = ReadConfigRepositories();
                }
                catch (Exception ex)
                {
                    _Logger.Logger.Write(_Logger.LogLevel.Error, "Reading the template repository list failed: " + ex.Message);
                }
                finally
                {
                    resetEvent.Set();
                }
            });
        }

        /// <summary>
        /// A copy of the list InitRepository loaded.
        /// </summary>
        public static List<string> GetConfigRepositories()
        {
            return new List<string>(repositories);
        }

        private static List<string> ReadConfigRepositories()
        {
            var list = new List<string>();
            string filePath = LocalTemplateManager.GetConfigFilePath();
            if (File.Exists(filePath))
            {
                foreach (string line in File.ReadAllLines(filePath))
                {
                    string url = line.Trim();
                    if (url.Length > 0)
                    {
                        list.Add(url);
                    }
                }
            }

            if (list.Count == 0)
            {
                list.Add(Settings.Default.public_template_repository);
            }

            return list;
        }
    }
}

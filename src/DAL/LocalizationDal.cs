using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using OSOT.Common;

namespace RalmeTec.DAL
{
    /// <summary>
    /// The localization database: one table per template uid and language ("&lt;uid&gt;.&lt;lang&gt;"),
    /// mapping a template node's nodeId to its translated name and description.
    /// </summary>
    public class LocalizationDal : ILocalizationDal
    {
        /// <summary>The open connection the lookups use.</summary>
        public static SQLiteConnection DatabaseConnection { get; set; }

        public SQLiteConnection GetSQLiteConnection(string databaseFilePath)
        {
            return new SQLiteConnection("Data Source=" + databaseFilePath + ";Read Only=True");
        }

        public bool CheckTableExistence(string tableName)
        {
            using (var command = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name", DatabaseConnection))
            {
                command.Parameters.AddWithValue("@name", tableName);
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// nodeId to (name, description); either may be null. Only a table that exists may be
        /// named: a table name cannot be a parameter, so it is quoted as an identifier.
        /// </summary>
        public Dictionary<string, Tuple<string, string>> GetAllDataByTableName(string tableName)
        {
            var data = new Dictionary<string, Tuple<string, string>>();
            string quotedTable = "\"" + tableName.Replace("\"", "\"\"") + "\"";
            using (var command = new SQLiteCommand("SELECT nodeId, name, description FROM " + quotedTable, DatabaseConnection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    data[reader.GetString(0)] = Tuple.Create(reader.IsDBNull(1) ? null : reader.GetString(1),
                                                             reader.IsDBNull(2) ? null : reader.GetString(2));
                }
            }
            return data;
        }

        public void FreeSQLiteConnection()
        {
            DatabaseConnection?.Close();
            DatabaseConnection = null;
        }

        /// <summary>
        /// The work folder holds the native SQLite library, so it goes first on this process's PATH.
        /// </summary>
        public void SetOsotWorkDirAsPath()
        {
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (!path.Contains(CAction.OsotWorkDir))
            {
                Environment.SetEnvironmentVariable("PATH", CAction.OsotWorkDir + Path.PathSeparator + path);
            }
        }

        /// <summary>
        /// The database deployed at start-up (OsotWorkDir\OsotFileHash), deployed here from the
        /// copy built into the program when it is missing; empty when there is none.
        /// </summary>
        public string CopyDatabaseFileToProgramDataWorkDir()
        {
            string databaseFilePath = Path.Combine(CAction.OsotWorkDir, CAction.OsotFileHash);
            try
            {
                if (!File.Exists(databaseFilePath))
                {
                    using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("RalmeTec.l10n.db"))
                    {
                        if (resource == null)
                        {
                            return string.Empty;
                        }
                        Directory.CreateDirectory(CAction.OsotWorkDir);
                        using (var file = File.Create(databaseFilePath))
                        {
                            resource.CopyTo(file);
                        }
                    }
                }
                return databaseFilePath;
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Failed to deploy the localization database: " + ex.Message);
                return string.Empty;
            }
        }
    }
}

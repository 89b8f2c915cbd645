/*
 * Declares SQLite access for localization. It opens a connection from a database file path, checks
 * that a table exists, and reads a whole table as a dictionary whose values are pairs of strings.
 * It also frees the connection and handles the work directory and database file copy.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace RalmeTec.DAL
{
    public interface ILocalizationDal
    {
        SQLiteConnection GetSQLiteConnection(string databaseFilePath);
        bool CheckTableExistence(string tableName);
        Dictionary<string, Tuple<string, string>> GetAllDataByTableName(string tableName);
        void FreeSQLiteConnection();
        void SetOsotWorkDirAsPath();
        string CopyDatabaseFileToProgramDataWorkDir();

    }
}

using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading;
using System.Xml;
using RalmeTec.DAL;

namespace RalmeTec.BAL;

/// <summary>
/// Reads translated names and descriptions from a SQLite database copied into a work directory at
/// construction and writes them into template XML in place.
/// </summary>
public class LocalizationBal : ILocalizationBal, System.IDisposable
{
    public static readonly Dictionary<string, int> CodePage = new Dictionary<string, int>
    {
        {
            "en",
            65001
        },
        {
            "fr",
            1147
        },
        {
            "es",
            1145
        },
        {
            "de",
            1141
        },
        {
            "ja",
            932
        },
        {
            "ko",
            949
        },
        {
            "zh-CN",
            936
        },
        {
            "zh-TW",
            950
        }
    };

    private string _databaseFilePath;

    private readonly ILocalizationDal _localizationDal = new LocalizationDal();

    public LocalizationBal()
    {
        _databaseFilePath = _localizationDal.CopyDatabaseFileToProgramDataWorkDir();
        _localizationDal.SetOsotWorkDirAsPath();
    }

    /// <summary>
    /// Does nothing when no database path was obtained or the table is missing; nodes whose nodeId
    /// has no row keep their text.
    /// </summary>
    public void LocalizeTemplateXmlDocument(XmlDocument templateXmlDocument, string tableName)
    {
        if (string.IsNullOrEmpty(_databaseFilePath))
        {
            return;
        }

        using var sqLiteConnection = _localizationDal.GetSQLiteConnection(_databaseFilePath);
        sqLiteConnection.Open();
        // The static connection must be set before the table check and lookup below, which go
        // through the DAL rather than this local connection.
        LocalizationDal.DatabaseConnection = sqLiteConnection;
        if (!_localizationDal.CheckTableExistence(tableName))
        {
            return;
        }

        var xmlNodeList = templateXmlDocument.SelectNodes("//*[@nodeId]");
        var allDataByTableName = _localizationDal.GetAllDataByTableName(tableName);
        foreach (XmlNode item in xmlNodeList)
        {
            if (item.Attributes == null)
            {
                continue;
            }

            // Every node matched by the XPath has a nodeId attribute, so this lookup cannot miss.
            var nodeId = item.Attributes["nodeId"].Value;
            if (!allDataByTableName.ContainsKey(nodeId))
            {
                continue;
            }

            var tuple = allDataByTableName[nodeId];
            // "log" is compared case-sensitively and takes only the description (Item2) as its
            // text; null entries leave the text unchanged.
            if (item.Name.Equals("log"))
            {
                if (tuple.Item2 != null)
                {
                    item.InnerText = tuple.Item2;
                }

                continue;
            }

            // STEP and GROUP match in any case, sequence only in lower case. These nodes need name
            // and description attributes, or the assignment throws.
            if (item.Name.Equals("STEP", System.StringComparison.OrdinalIgnoreCase) ||
                item.Name.Equals("GROUP", System.StringComparison.OrdinalIgnoreCase) ||
                item.Name.Equals("sequence"))
            {
                if (tuple.Item1 != null)
                {
                    item.Attributes["name"].Value = tuple.Item1;
                }

                if (tuple.Item2 != null)
                {
                    item.Attributes["description"].Value = tuple.Item2;
                }
            }
        }

        sqLiteConnection.Close();
    }

    public string GetDatabaseTableName(string templateUid)
    {
        return templateUid + "." + GetTwoLetterLanguageName();
    }

    /// <summary>
    /// Returns a two-letter code for en, fr, es, de, ja and ko; for Chinese the full culture name
    /// such as zh-CN or zh-TW; any other language falls back to en.
    /// </summary>
    public static string GetTwoLetterLanguageName()
    {
        var name = Thread.CurrentThread.CurrentUICulture.Name;
        var twoLetterISOLanguageName = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
        if (twoLetterISOLanguageName.Equals(LanguageSupport.en.ToString()) ||
            twoLetterISOLanguageName.Equals(LanguageSupport.fr.ToString()) ||
            twoLetterISOLanguageName.Equals(LanguageSupport.es.ToString()) ||
            twoLetterISOLanguageName.Equals(LanguageSupport.de.ToString()) ||
            twoLetterISOLanguageName.Equals(LanguageSupport.ja.ToString()) ||
            twoLetterISOLanguageName.Equals(LanguageSupport.ko.ToString()))
        {
            return twoLetterISOLanguageName;
        }

        if (twoLetterISOLanguageName.Equals(LanguageSupport.zh.ToString()))
        {
            return name;
        }

        return LanguageSupport.en.ToString();
    }

    public void Dispose()
    {
    }

    private enum LanguageSupport
    {
        en,
        fr,
        es,
        de,
        ja,
        ko,
        zh
    }
}

/*
 * Declares system queries and one writer: setup status, architecture, OS version, whether the
 * Defender and update services run, and saving an answer file.
 */
using RalmeTec.Common;
using System.Xml;

namespace RalmeTec.DAL
{
    public interface IGeneralizeDal
    {
        string GetWindowSetupStatus();
        OS_ARCHITECTURE GetOsArchitecture();
        OSVERSION GetCurrentOsVersion();
        void WriteAnswerFile(XmlDocument xml);
        bool IsWindowDefenderRunning();
        bool IsWindowUpdateServiceRunning();
    }
}

/*
 * Declares one call that takes targetTn and a status string and returns a bool.
 */
using RalmeTec.BAL;
using RalmeTec.DAL;
using System.ServiceProcess;
using _Logger;

namespace RalmeTec.Common
{
    internal interface IScheduledTaskHelper
    {
        bool RunTask(string targetTn, string status);
    }
}

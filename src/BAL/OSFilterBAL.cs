/*
 * Filters the step elements of a template by operating system. GetFilteredTemplate walks each
 * selected step and applies two independent checks: a runOnOs token list compared with this
 * machine's OS key from GetCurrentOsKey, and an osReleaseId range expression.
 * ValidateAttributeSyntax checks that expression, and ValidateOSReleaseIdWithTargetConfiguration
 * evaluates it against a release id read once into a static field. A step failing either check is
 * tagged skipStep="true" or removed from the document. The range helpers parse four-digit ids in
 * open ranges like 1234+ and closed ranges like 1234-1278, each with an optional exclusion list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using RalmeTec.Model;
using OSOT.CollectorMechanism;
using OSOT.CollectorMechanism.Local;
using RalmeTec.Common;

namespace RalmeTec.BAL
{
    public class OSFilterBAL
    {
        private IAbstractCollectorFactory _collectorFactory;
        private IAbstractOSCollector _osCollector;
        /// <summary>
        /// Read once, the first time the class is used, and shared by every instance; its Version
        /// text is parsed as the current release id for the osReleaseId check.
        /// </summary>
        private static SystemInfoModel sysInfo = DAL.SystemInfoDAL.GetOperatingSystemInfo();

        public OSFilterBAL()
        {
            _collectorFactory = new WMICollectorFactory();
            _osCollector = _collectorFactory.CreateOSCollector();
        }


        /// <summary>
        /// Edits templateDoc in place. With skipStep set, a step that fails a check stays in the
        /// document but gains skipStep="true"; otherwise the step is detached from its parent. A
        /// step with neither attribute is left unchanged.
        /// </summary>
        public bool GetFilteredTemplate(XmlDocument templateDoc, bool skipStep)
        {

            // Keys of Os.DicOS; a positive runOnOs token is accepted when it appears among them.
            List<string> osList = new List<string>();
            foreach (string s in Os.DicOS.Keys)
                osList.Add(s);
            // The key of this machine's OS, matched against the exclusion tokens.
            string currentOs = GetCurrentOsKey();


            foreach (XmlNode stepNode in templateDoc.SelectNodes(".//step"))
            {


                /* xml node attribute exist for runOnOs:
                    runOnOs="7601" 
                    runOnOs="7601,8400" 
                    runOnOs="*" 
                    runOnOs="-7601" 
                    runOnOs="-7601,-8400" 
                    runOnOs="-7601,-8300" 
                 */

                string runOnOsAttribute = string.Empty;

                //filetr node based on Operating System
                try
                {
                    // If reading the attribute throws, the catch moves on to the next step, so
                    // neither check is applied to this one.
                    XmlAttribute runOnOsAttr = stepNode.Attributes["runOnOs"];
                    if (runOnOsAttr != null)
                    {
                        runOnOsAttribute = runOnOsAttr.Value;
                    }
                    else
                        runOnOsAttribute = string.Empty;
                }
                catch (Exception)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(runOnOsAttribute))
                {

                    // Tokens are split on commas only and are not trimmed, so "7601, 8400" yields
                    // the token " 8400" with a leading space.
                    string[] runOnOsNodeArray = runOnOsAttribute.Split(new char[] { ',' });
                    // A list of exclusions only matches every OS it does not exclude.
                    bool isOsMatched = runOnOsNodeArray.All(runOnOsNode => runOnOsNode.StartsWith("-"));
                    foreach (string runOnOsNode in runOnOsNodeArray)
                    {
                        // An exclusion token that is not this machine's OS is ignored; one that
                        // is ends the scan as not matched, unless an earlier token already
                        // matched and broke out. E.g. "-7601" keeps the step everywhere but on
                        // Windows 7.
                        if (runOnOsNode.StartsWith("-"))
                        {
                            if (!runOnOsNode.Substring(1).Equals(currentOs))
                                continue;

                            isOsMatched = false;
                            break;

                        }
                        else if (runOnOsNode.Equals("*"))
                        {
                            // The wildcard sets a match but keeps scanning, so a later exclusion
                            // of this machine still wins: on Windows 7, "*,-7601" ends not
                            // matched.
                            isOsMatched = true;
                        }
                        else if (osList.IndexOf(runOnOsNode) != -1)
                        {
                            // Because of this break, exclusion tokens listed after a matching
                            // positive token are never examined.
                            isOsMatched = true;
                            break;
                        }
                    }

                    if (!isOsMatched)
                    {
                        if (skipStep)
                        {
                            XmlAttribute skipAttribute = templateDoc.CreateAttribute("skipStep");
                            skipAttribute.Value = "true";
                            stepNode.Attributes.Append(skipAttribute);
                        }
                        else
                            stepNode.ParentNode.RemoveChild(stepNode);
                    }
                }

                //filetr node based on OsReleaseId
                try
                {
                    XmlAttribute osRelIdAttribute = stepNode.Attributes["osReleaseId"];
                    if (osRelIdAttribute != null)
                    {
                        runOnOsAttribute = osRelIdAttribute.Value;
                    }
                    else
                        runOnOsAttribute = string.Empty;
                }
                catch (Exception)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(runOnOsAttribute))
                {
                    // Starts true, so a value that fails the syntax check keeps the step. The
                    // release id below is parsed from sysInfo.Version, which must hold an integer
                    // or int.Parse throws out of this method.
                    bool isOsMatched = true;
                    // Validate the attribute syntax here. The multiple values will be comema seperated. 
                    // If its invalid syntax, just ignore the attribute value consider it as true for processing and continue 
                    // numeric(4 digit number)
                    // e.g  1234+   , ( 1238+, !(  1239, 1240, ..)) 
                    // 4 digit - 4 digit   e.g  1234 - 1278 , (1234 - 1278, !(1239, 1240, ..)) 
                    int OSReleaseId = int.Parse(sysInfo.Version);
                    if (ValidateAttributeSyntax(runOnOsAttribute))
                    {
                        // E.g. "1234-1278, !(1250)" gives false on release 1250 and true on
                        // release 1260.
                        isOsMatched = ValidateOSReleaseIdWithTargetConfiguration(runOnOsAttribute, OSReleaseId);
                    }


                    if (!isOsMatched)
                    {
                        // The removal below checks ParentNode because the runOnOs filter above may
                        // already have detached this same step.
                        if (skipStep)
                        {
                            XmlAttribute skipAttribute = templateDoc.CreateAttribute("skipStep");
                            skipAttribute.Value = "true";
                            stepNode.Attributes.Append(skipAttribute);
                        }
                        else if (stepNode.ParentNode != null)
                            stepNode.ParentNode.RemoveChild(stepNode);
                    }



                }
            }


            // No path returns false; failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// The key of Os.DicOS that names this machine's OS, or null when none does.
        /// </summary>
        private static string GetCurrentOsKey()
        {
            switch (CommonHelper.GetCurrentOSVersion())
            {
                case OSVERSION.WINDOWS_7: return "7601";
                case OSVERSION.WINDOWS_8: return "8400";
                case OSVERSION.WINDOWS_8_1: return "9600";
                case OSVERSION.WINDOWS_10: return "10";
                case OSVERSION.WINDOWS_11: return "11";
                case OSVERSION.WINDOWS_SERVER_2008_R2: return "2008";
                case OSVERSION.WINDOWS_SERVER_2012: return "2012";
                case OSVERSION.WINDOWS_SERVER_2012_R2: return "2012R2";
                case OSVERSION.WINDOWS_SERVER_2016: return "2016";
                case OSVERSION.WINDOWS_SERVER_2019: return "2019";
                // Windows Server 2025 (build 26100 on) is reported as Windows Server 2022.
                case OSVERSION.WINDOWS_SERVER_2022: return CommonHelper.GetCurrentBuildNumber() >= 26100 ? "2025" : "2022";
                // On an OS with no mapped key this returns null, which no exclusion token's text
                // equals, so every exclusion is then ignored.
                default: return null;
            }
        }

        /// <summary>
        /// True when the whole value matches one of four shapes built from exactly four-digit ids.
        /// Whitespace is allowed only around the comma and inside the exclusion list, not around
        /// '+' or '-': "1234+" and "1234-1278" pass, while "1234 - 1278" and "12345+" fail.
        /// </summary>
        public static bool ValidateAttributeSyntax(string value)
        {

            string openRangePattern = @"^\d{4,4}[+]$";

            //e.g  1234+   , ( 1238+, !(  1239, 1240, ..)) 
            string openRangeWithExclusionsPattern = @"^\d{4,4}[+][\s]*[,][\s]*[!][(]([\s]*\d{4,4}[\s]*[,]?[\s]*)+[)]$";

            //4 digit - 4 digit   e.g  1234 - 1278 
            string closedRangePattern = @"^\d{4,4}[-]\d{4,4}$";

            //e.g  1234 - 1278 , (1234 - 1278, !(1239, 1240, ..)) 
            string closedRangeWithExclusionsPattern = @"^\d{4,4}[-]\d{4,4}[\s]*[,][\s]*[!][(]([\s]*\d{4,4}[\s]*[,]?[\s]*)+[)]$";



            if (Regex.IsMatch(value, openRangePattern) || Regex.IsMatch(value, openRangeWithExclusionsPattern) || Regex.IsMatch(value, closedRangePattern) || Regex.IsMatch(value, closedRangeWithExclusionsPattern))
                return true;

            return false;


        }

        /// <summary>
        /// Separates the range from the exclusion list and delegates. With a comma, the text after
        /// the '!' supplies the excluded ids and the text before the first comma is the range.
        /// Without a comma, a trailing '+' means an open range and a '-' means a closed one. Trace:
        /// "1234+, !(1239, 1240)" with release 1239 gives range "1234+" and exclusions [1239,
        /// 1240], so the result is false; release 1300 gives true.
        /// </summary>
        public static bool ValidateOSReleaseIdWithTargetConfiguration(string osReleaseIdAttr, int curOSReleaseId)
        {
            if (osReleaseIdAttr.Contains(",")) //contains !(  1239, 1240, ..)) etc.
            {

                int listPos = osReleaseIdAttr.Contains("!") ? 1 : 0;// (first OSReleaseId line is a '&' condition value, second is exclusion condition value

                //e.g  1234 - 1278 , (1234 - 1278, !(1239, 1240, 1270))
                int[] excludedIdArr = (GetExcludedReleaseIds(osReleaseIdAttr.Split(new char[] { '!' })[listPos]));

                // '+' is tested before '-', so an open range wins when both characters appear.
                if (osReleaseIdAttr.Contains("+"))
                    return (ProcessOpenedRange(osReleaseIdAttr.Split(',')[0], curOSReleaseId, excludedIdArr));

                else if (osReleaseIdAttr.Contains("-"))
                    return (ProcessClosedRange(osReleaseIdAttr.Split(',')[0], curOSReleaseId, excludedIdArr));
            }
            else
            {
                //e.g :1234+ 
                if (osReleaseIdAttr.EndsWith("+"))
                    return (ProcessOpenedRange(osReleaseIdAttr, curOSReleaseId, null));

                //e.g : 1234 - 4324
                else if (osReleaseIdAttr.Contains("-"))
                    return (ProcessClosedRange(osReleaseIdAttr, curOSReleaseId, null));

            }
            // Reached when no range marker is found; the caller then treats the step as not
            // matched.
            return false;

        }


        /// <summary>
        /// Inclusive lower bound: with "1234+", releases 1234 and above match unless they are
        /// listed in excludedIdArr. A null array means no exclusions.
        /// </summary>
        public static bool ProcessOpenedRange(string osReleaseIdAttr, int curOSReleaseId, int[] excludedIdArr)
        {
            int min;
            // The '+' is replaced before parsing; if the remaining text does not parse, the range
            // never matches.
            if (int.TryParse(osReleaseIdAttr.Replace('+', '\0'), out min))
            {
                if (excludedIdArr != null)
                {
                    if ((curOSReleaseId >= min) && !IsIdInExcludedArr(curOSReleaseId, excludedIdArr))
                        return true;
                }
                else
                {
                    if (curOSReleaseId >= min)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Inclusive at both ends: "1234-1278" matches 1234 through 1278. The text must split on
        /// '-' into exactly two parseable parts, and a range whose first bound exceeds the second
        /// matches nothing.
        /// </summary>
        public static bool ProcessClosedRange(string osReleaseIdAttr, int curOSReleaseId, int[] excludedIdArr)
        {
            int min;
            int max;

            string[] osReleaseIdArr = osReleaseIdAttr.Split(new char[] { '-' });
            if (osReleaseIdArr.Length == 2 && int.TryParse(osReleaseIdArr[0], out min) && int.TryParse(osReleaseIdArr[1], out max))
            {
                if (excludedIdArr != null)
                {
                    if (curOSReleaseId <= max && curOSReleaseId >= min && !IsIdInExcludedArr(curOSReleaseId, excludedIdArr))
                        return true;
                }
                else
                {
                    if (curOSReleaseId <= max && curOSReleaseId >= min)
                        return true;
                }

            }

            return false;
        }


        /// <summary>
        /// Linear scan; an empty array excludes nothing.
        /// </summary>
        private static bool IsIdInExcludedArr(int curOsReleaseId, int[] excludedIdArr)
        {
            foreach (int excludedId in excludedIdArr)
            {
                if (curOsReleaseId == excludedId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Collects every run of four digits in order, e.g. " !(1239, 1240, 1270)" gives [1239,
        /// 1240, 1270]. Text with no such run gives an empty array.
        /// </summary>
        public static int[] GetExcludedReleaseIds(string excludedIds)
        {
            //e.g !(1239, 1240, 1270)
            Regex rx = new Regex(@"\d{4,4}");
            MatchCollection mc = rx.Matches(excludedIds);
            int[] arr = new int[mc.Count];
            int pos = 0;
            foreach (Match m in mc)
            {
                arr[pos++] = Int32.Parse(m.Value);
            }
            return arr;
        }
    }
}

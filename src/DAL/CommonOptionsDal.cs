using RalmeTec.Model;
using RalmeTec.Model.AnalyzeModel;
using RalmeTec.ViewModel.AnalyzeViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

namespace RalmeTec.DAL
{
    /// <summary>
    /// Applies common options to the analysis rows, the step tree and the template XML, and
    /// writes the solid colour theme.
    /// </summary>
    public class CommonOptionsDal : ICommonOptionsDal
    {
        private const string SolidColorThemeName = "SolidColor.theme";

        /// <summary>
        /// Selects or deselects the rows whose UseCaseCategory (and, when given, UseCaseLevel)
        /// match exactly, and the step of each row, found by Entity + Step. A null collection
        /// changes nothing; a null dictionary leaves the steps as they are.
        /// </summary>
        public void UpdateCollection(Dictionary<string, StepItem> flatItemDict, ObservableCollection<AnalyzeCollectionModel> collection, bool selected, TabType useCaseCategory, string useCaseLevel = null)
        {
            if (collection == null)
            {
                return;
            }

            string category = useCaseCategory.ToString();
            foreach (AnalyzeCollectionModel item in collection.Where(i => i.UseCaseCategory == category && (useCaseLevel == null || i.UseCaseLevel == useCaseLevel)))
            {
                item.ValueChildIsChecked = selected;
                if (flatItemDict != null && flatItemDict.TryGetValue(item.Entity + item.Step, out StepItem step))
                {
                    step.IsChecked = selected;
                }
            }
        }

        /// <summary>
        /// Writes the chosen colour, as Windows stores it ("R G B" in decimal), into the data of
        /// every registry value named Background set by the template's solid background steps
        /// (useCaseCategory Background, useCaseLevel SolidBackground). No colour leaves the
        /// template's data as it is; throws ArgumentException when ColorValue is not a colour,
        /// for example "#12".
        /// </summary>
        public void MakeBackgroundTheme(XmlDocument templateDocNode, Background background)
        {
            if (string.IsNullOrWhiteSpace(background.ColorValue))
            {
                _Logger.Logger.Write(_Logger.LogLevel.Information, "No solid background colour given; the template's colour is left as it is.");
                return;
            }
            string rgb = ToRgb(background.ColorValue);
            XmlNodeList dataNodes = templateDocNode.SelectNodes(
                $"//step[@useCaseCategory='{TabType.Background}' and @useCaseLevel='SolidBackground']//params[valueName='Background']/data");
            foreach (XmlNode dataNode in dataNodes)
            {
                dataNode.InnerText = rgb;
            }

            if (dataNodes.Count == 0)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Information, "No solid background step sets the Background value; colour " + rgb + " not applied.");
            }
            else
            {
                _Logger.Logger.Write("Solid background colour set to " + rgb + " in " + dataNodes.Count + " step(s).");
            }
        }

        /// <summary>
        /// Removes from the template the built-in app steps of the apps the user keeps: the
        /// steps tagged useCaseCategory BuildInApp with useCaseLevel the name of a set flag (for
        /// example "Calculator"). The steps are removed, not deselected, so that selecting the
        /// whole category afterwards still keeps those apps.
        /// </summary>
        public void UpdateBuildInAppXmlContent(XmlDocument templateDocNode, BuildInApp buildInApp)
        {
            var apps = new[]
            {
                (nameof(BuildInApp.Cortana), buildInApp.Cortana),
                (nameof(BuildInApp.AlarmsClock), buildInApp.AlarmsClock),
                (nameof(BuildInApp.ScreenSketch), buildInApp.ScreenSketch),
                (nameof(BuildInApp.Camera), buildInApp.Camera),
                (nameof(BuildInApp.SoundRecorder), buildInApp.SoundRecorder),
                (nameof(BuildInApp.Calculator), buildInApp.Calculator),
                (nameof(BuildInApp.StickyNotes), buildInApp.StickyNotes),
                (nameof(BuildInApp.MsPaint), buildInApp.MsPaint),
                (nameof(BuildInApp.WebExtensions), buildInApp.WebExtensions),
                (nameof(BuildInApp.Photos), buildInApp.Photos),
                (nameof(BuildInApp.MSTeams), buildInApp.MSTeams),
                (nameof(BuildInApp.Outlook), buildInApp.Outlook)
            };

            foreach (string app in apps.Where(a => a.Item2).Select(a => a.Item1))
            {
                var steps = templateDocNode.SelectNodes($"//step[@useCaseCategory='{TabType.BuildInApp}' and @useCaseLevel='{app}']")
                    .Cast<XmlNode>().ToList();
                foreach (XmlNode step in steps)
                {
                    step.ParentNode.RemoveChild(step);
                }
                _Logger.Logger.Write("Built-in app " + app + " is kept: " + steps.Count + " removal step(s) taken out of the template.");
            }
        }

        /// <summary>
        /// Writes %SystemRoot%\resources\Themes\SolidColor.theme (C:\Windows when SystemRoot is not
        /// set): no wallpaper and the background colour rgb ("R G B" in decimal). Creates the
        /// folder when it is missing. Returns the file's path, or null when it cannot be written.
        /// </summary>
        public string CopyCustomizedThemeToProfileLocation(string rgb)
        {
            string themesFolder = (Environment.GetEnvironmentVariable("SystemRoot") ?? @"C:\Windows") + @"\resources\Themes";
            string themePath = themesFolder + @"\" + SolidColorThemeName;
            string[] theme =
            {
                "[Theme]",
                "DisplayName=Solid Color",
                "",
                @"[Control Panel\Desktop]",
                "Wallpaper=",
                "TileWallpaper=0",
                "WallpaperStyle=0",
                "",
                @"[Control Panel\Colors]",
                "Background=" + rgb,
                "",
                "[VisualStyles]",
                @"Path=%SystemRoot%\resources\Themes\Aero\Aero.msstyles",
                "ColorStyle=NormalColor",
                "Size=NormalSize",
                "",
                "[MasterThemeSelector]",
                "MTSM=DABJDKT",
                ""
            };

            try
            {
                Directory.CreateDirectory(themesFolder);
                File.WriteAllText(themePath, string.Join("\r\n", theme));
                _Logger.Logger.Write("Solid colour theme (" + rgb + ") written to " + themePath);
                return themePath;
            }
            catch (Exception ex)
            {
                _Logger.Logger.Write(_Logger.LogLevel.Error, "Failed to write " + themePath + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// "#0064B1" gives "0 100 177".
        /// </summary>
        private static string ToRgb(string colorValue)
        {
            Color color;
            try
            {
                color = ColorTranslator.FromHtml(colorValue.Trim());
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid background colour: " + colorValue, ex);
            }
            return color.R + " " + color.G + " " + color.B;
        }
    }
}

namespace RalmeTec.Model.AnalyzeModel
{
    // DataGrid Column Level Icon
    internal static class IconPic
    {
        public const string MandatoryTemplate = "/Images/st_critical_16.png";
        public const string RecommendedTemplate = "/Images/st_warning_16.png";
        public const string OptionalTemplate = "/Images/st_info_16.png";
        /// <summary>
        /// Same image as MandatoryTemplate, so error rows and mandatory rows look alike.
        /// </summary>
        public const string ErrorTemplate = "/Images/st_critical_16.png";
        public const string DefaultTemplate = "/Images/st_normal_16.png"; //this one is invisible, only ensure the column display.
    }
}

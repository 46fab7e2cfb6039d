namespace FKModels.Utils
{
    /// <summary>
    /// Values shared by the font models, the catalog and the importers.
    /// </summary>
    public static class Defines
    {
        /// <summary>
        /// Family written for a saved record whose family was not found; such records are matched
        /// on PSName alone.
        /// </summary>
        public const string IMPORT_STRING_NOT_FOUND = "<not found>";

        /// <summary>
        /// Font file format. NONE is an unknown or unsupported format.
        /// </summary>
        public enum FONTFORMAT
        {
            FONTFORMAT_NONE,
            FONTFORMAT_OTF,
            FONTFORMAT_TTF,
            FONTFORMAT_TTC
        }

        /// <summary>
        /// Format codes 0 to 5 of the older font list; the codes not named here are formats that
        /// are no longer supported.
        /// </summary>
        public enum FK1_FONTFORMAT
        {
            FONTFORMAT_OTF = 1,
            FONTFORMAT_TTF = 2,
            FONTFORMAT_TTC = 3
        }

        /// <summary>
        /// NOT_INSTALLED: a placeholder built from a saved record with no file. UNKNOWN: format
        /// NONE. NORMAL: a standard system font. ADDED: every other installed font.
        /// </summary>
        public enum FONT_KIND
        {
            NOT_INSTALLED,
            UNKNOWN,
            NORMAL,
            ADDED
        }
    }
}

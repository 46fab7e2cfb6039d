using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static FKModels.Utils.Defines;

namespace FKModels.Font
{
    /// <summary>
    /// What the catalog knows of one font file: the names read from the file, and what the
    /// reference tables add.
    /// </summary>
    public class FontMetaData
    {
        public string FilePath { get; set; }
        public long Modified { get; set; }
        public bool IsUserFont { get; set; }
        public bool IsStandardFont { get; set; }
        public bool FlagFileExisted { get; set; }
        public bool FlagTableInfoUpdated { get; set; }
        public FontInfo FontInfo { get; } = new FontInfo();
        public MPTableInfo MPTableInfo { get; } = new MPTableInfo();

        public FontMetaData()
        {
            FilePath = string.Empty;
        }

        public FontMetaData(string filePath) : this()
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Placeholder for a record of an older list that matched no font; type is the record's
        /// converted format.
        /// </summary>
        public FontMetaData(string psName, string fullName, int type) : this()
        {
            FontInfo.PSName = psName;
            FontInfo.FullName = fullName;
            FontInfo.Format = type;
        }

        /// <summary>
        /// Placeholder for a saved record that matched no font.
        /// </summary>
        public FontMetaData(string family, string psName, string fullName) : this()
        {
            FontInfo.Family = family;
            FontInfo.PSName = psName;
            FontInfo.FullName = fullName;
        }
    }

    /// <summary>
    /// The strings start empty and stay non-null: the metadata cache writes nothing for a null
    /// string and would misread every later field.
    /// </summary>
    public class FontInfo
    {
        public string FontNameJP { get; set; } = string.Empty;
        public string FontNameEN { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
        public string PSName { get; set; } = string.Empty;
        public string Family { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string Copyright { get; set; } = string.Empty;
        public string Trademarks { get; set; } = string.Empty;
        public string Designer { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string ProductKey { get; set; } = string.Empty;
        public int WeightClass { get; set; }
        public int Format { get; set; }
    }

    public class MPTableInfo
    {
        public int Makers { get; set; }
        public int Langs { get; set; }
        public int Classifications { get; set; }
        public string SimpleWeights { get; set; }
        public string LabelMakers { get; set; }
        public Collection<int> ImageWords { get; set; }
        public Collection<int> Usages { get; set; }
    }

    public abstract class BaseFont
    {
        public string Family { get; protected set; }
        public string PSName { get; protected set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// One font file, or a placeholder for a saved record with no file.
    /// </summary>
    public class SingleFont : BaseFont
    {
        public FontMetaData MetaData { get; }
        public string FilePath => MetaData.FilePath;
        public string FullName => MetaData.FontInfo.FullName;

        public FONT_KIND Kind
        {
            get
            {
                if (string.IsNullOrEmpty(MetaData.FilePath)) return FONT_KIND.NOT_INSTALLED;
                if (MetaData.FontInfo.Format == (int)FONTFORMAT.FONTFORMAT_NONE) return FONT_KIND.UNKNOWN;
                return MetaData.IsStandardFont ? FONT_KIND.NORMAL : FONT_KIND.ADDED;
            }
        }

        public SingleFont(FontMetaData fontMetaData)
        {
            MetaData = fontMetaData;
            Family = fontMetaData.FontInfo.Family;
            PSName = fontMetaData.FontInfo.PSName;
            IsActive = Kind != FONT_KIND.NOT_INSTALLED;
        }
    }

    /// <summary>
    /// Several files of the same family and PostScript name; one of them is the selected copy.
    /// </summary>
    public class DuplicateFont : BaseFont
    {
        public List<SingleFont> Fonts { get; }
        public SingleFont SelectedFont { get; set; }

        public DuplicateFont(IEnumerable<SingleFont> fonts, string family, string psName)
        {
            Fonts = fonts.ToList();
            Family = family;
            PSName = psName;
            SelectedFont = Fonts.FirstOrDefault();
            IsActive = SelectedFont != null && SelectedFont.IsActive;
        }
    }
}

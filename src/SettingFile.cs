/*
 * JSON data models for the application's settings, font lists and search data, mapped to
 * snake_case or hyphenated keys through JsonProperty. Several types carry a static default file
 * path in the roaming or common app data folder, and JsonFile or the zipped loaders read and write
 * them. Header types stamp the current UTC time when constructed and can refresh it later. Members
 * marked JsonIgnore hold runtime-only state that is never written.
 */
using a;
using FKModels;
using FKModels.Item;
using FKModels.SearchMP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace App.FontData
{
  /// <summary>
  /// Root of a font list file: a Setting header and the entries; FileType is not stored in JSON.
  /// </summary>
  public class FontListDocument
  {
    [JsonProperty(PropertyName = "setting")]
    public SettingHeader Setting { get; set; }

    [JsonProperty(PropertyName = "entries")]
    public Collection<FontEntry> Items { get; set; }

    [JsonIgnore]
    public FontConstants.BinaryChoice FileType { get; set; }

    /// <summary>
    /// Newtonsoft uses this constructor when deserializing, so a loaded document reports COOP
    /// unless a caller changes FileType.
    /// </summary>
    public FontListDocument()
    {
      FileType = FontConstants.BinaryChoice.FONTNAMETYPE_COOP;
      Setting = new SettingHeader();
      Items = new Collection<FontEntry>();
    }

    /// <summary>
    /// Chaining to this() first creates Setting and Items before FileType is overridden.
    /// </summary>
    public FontListDocument(FontConstants.BinaryChoice type)
        : this()
    {
      FileType = type;
    }
    public static readonly string DefaultFilePath = Path.Combine(FontConstants.RoamingAppDataFolder, FontConstants.ResourceText08);
  }

  public class FontEntry
  {
    /// <summary>
    /// Backing field for Type, written only after the setter's range check.
    /// </summary>
    private int type;
    /// <summary>
    /// Required.Always makes deserialization fail when the name is missing or null.
    /// </summary>
    [JsonProperty(PropertyName = "name", Required = Required.Always)]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "type", Required = Required.Always)]
    public int Type
    {
      get { return type; }
      set
      {
        // Only 0 and 1 pass. The setter also runs during deserialization, so a file with type 2
        // fails to load.
        if (value < 0 || value > 1)
        {
          throw new ArgumentException();
        }
        type = value;
      }
    }

    [JsonProperty(PropertyName = "fonts", Required = Required.Always)]
    public Collection<FontRecord> Fonts { get; set; }

    [JsonProperty(PropertyName = "collections", Required = Required.Always)]
    public Collection<FontCollection> Collections { get; set; }

    [JsonIgnore]
    public bool IsNameValid { get; set; }

    /// <summary>
    /// Both lists start empty, so an entry built for one kind has an empty, non-null list for the
    /// other.
    /// </summary>
    public FontEntry()
    {
      Fonts = new Collection<FontRecord>();
      Collections = new Collection<FontCollection>();
    }

    public FontEntry(string name, IList<FontRecord> fonts)
        : this()
    {
      Name = name;
      // The cast value must be 0 or 1, or the Type setter throws.
      Type = (int)ItemType.Collection;
      // Collection<T>(IList<T>) wraps the passed list rather than copying it, so later changes to
      // that list show through here.
      Fonts = new Collection<FontRecord>(fonts);
    }

    public FontEntry(string name, IList<FontCollection> collections)
        : this()
    {
      Name = name;
      Type = (int)ItemType.Group;
      // As with fonts, the passed list is wrapped, not copied.
      Collections = new Collection<FontCollection>(collections);
    }
  }

  public class FontRecord
  {
    [JsonProperty(PropertyName = "family", Required = Required.Always)]
    public string Family { get; set; }

    [JsonProperty(PropertyName = "ps_name", Required = Required.Always)]
    public string PSName { get; set; }

    [JsonProperty(PropertyName = "full_name", Required = Required.Always)]
    public string FullName { get; set; }

    /// <summary>
    /// Holds the converted font format from the compressed reader; it is never written to JSON.
    /// </summary>
    [JsonIgnore]
    public int Type { get; set; }

    public FontRecord()
    {
      // Strings start empty rather than null, so a record built with the other constructor leaves
      // Family as an empty string.
      Family = string.Empty;
      PSName = string.Empty;
      FullName = string.Empty;
    }

    /// <summary>
    /// The int first argument selects this overload over the family one; Family stays empty.
    /// </summary>
    public FontRecord(int type, string psName, string fullName)
        : this()
    {
      Type = type;
      PSName = psName;
      FullName = fullName;
    }

    public FontRecord(string family, string psName, string fullName)
        : this()
    {
      Family = family;
      PSName = psName;
      FullName = fullName;
    }
  }

  public class FontCollection
  {
    [JsonProperty(PropertyName = "name", Required = Required.Always)]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "fonts", Required = Required.Always)]
    public Collection<FontRecord> Fonts { get; set; }

    [JsonIgnore]
    public bool IsNameValid { get; set; }

    /// <summary>
    /// Fonts stays null until deserialization or the caller sets it.
    /// </summary>
    public FontCollection() { }

    public FontCollection(string name, IList<FontRecord> fonts)
    {
      Name = name;
      // The passed list is wrapped, not copied.
      Fonts = new Collection<FontRecord>(fonts);
    }
  }

  /// <summary>
  /// Matches the extracted search JSON; MPSearchLoader casts it and reads its entries.
  /// </summary>
  public class MPSearchData
  {
    [JsonProperty(PropertyName = "setting")]
    public FileSetting Setting { get; set; }

    [JsonProperty(PropertyName = "mp-search-entries")]
    public Collection<MPSearchEntry> MPSearchEntries { get; set; }

    /// <summary>
    /// Nothing is initialized, so both members are null when the JSON lacks them.
    /// </summary>
    public MPSearchData() { }
    /// <summary>
    /// Used as a base path: the loaders append one suffix for the archive and another for the
    /// extracted JSON.
    /// </summary>
    public static readonly string DefaultFilePath = Path.Combine(FontConstants.CommonAppDataFolder, FontConstants.ResourceText06);
  }

  public class AppSettings
  {
    [JsonProperty(PropertyName = "first_start")]
    public bool FirstStart { get; set; }

    [JsonProperty(PropertyName = "state_maximize")]
    public bool StateMaximize { get; set; }

    [JsonProperty(PropertyName = "selected_index")]
    public int SelectedIndex { get; set; }

    [JsonProperty(PropertyName = "sample_string")]
    public string SampleString { get; set; }

    [JsonProperty(PropertyName = "window_size")]
    public WindowSize Window_Size { get; set; }

    [JsonProperty(PropertyName = "setting_environment")]
    public FontWarningSettings Setting_Environment { get; set; }

    /// <summary>
    /// Defaults for a first run: first-start set, window not maximized, first item selected, no
    /// sample text.
    /// </summary>
    public AppSettings()
    {
      this.FirstStart = true;
      this.StateMaximize = false;
      this.SelectedIndex = 0;
      this.SampleString = null;

      Window_Size = new WindowSize();
      Setting_Environment = new FontWarningSettings();
    }
    /// <summary>
    /// The settings file sits in the roaming folder, beside the user's font lists.
    /// </summary>
    public static readonly string SettingsFilePath = Path.Combine(FontConstants.RoamingAppDataFolder, FontConstants.ResourceText11);
  }

  public class WindowSize
  {
    [JsonProperty(PropertyName = "x")]
    public Double X { get; set; }

    [JsonProperty(PropertyName = "y")]
    public double Y { get; set; }

    [JsonProperty(PropertyName = "width")]
    public Double Width { get; set; }

    [JsonProperty(PropertyName = "height")]
    public Double Height { get; set; }

    [JsonProperty(PropertyName = "width_lib_area")]
    public double Width_Lib { get; set; }

    /// <summary>
    /// Private readonly fields are not serialized; they only supply the default size. X and Y
    /// default to 0.
    /// </summary>
    readonly double WIDTH = 1200;
    readonly double HEIGHT = 615;
    readonly double WIDTH_LIB = 267;
    public WindowSize()
    {
      Width = WIDTH;
      Height = HEIGHT;
      Width_Lib = WIDTH_LIB;
    }
  }

  public class FontWarningSettings
  {
    [JsonProperty(PropertyName = "enable_disable_font_warning")]
    public bool Enable_Disable_Font_Warning { get; set; }

    [JsonProperty(PropertyName = "font_not_support_warning")]
    public bool Font_Not_Support_Warning { get; set; }

    public FontWarningSettings()
    {
      // Both warnings start enabled.
      Enable_Disable_Font_Warning = true;
      Font_Not_Support_Warning = true;
    }
  }

  public class FileSetting
  {
    [JsonProperty(PropertyName = "file_version")]
    public string FileVersion { get; set; }

    [JsonProperty(PropertyName = "update_at")]
    public string UpdateAt { get; set; }

    public FileSetting()
    {
      // The timestamp is set at construction, and deserialization then replaces it with the file's
      // value when the key is present.
      UpdateAt = DateTime.UtcNow.ToString(InstallerStrings.ks());
    }

    public void RefreshUpdateTime()
    {
      // Uses the same format string as the constructor, so stamps from either source compare
      // alike.
      UpdateAt = DateTime.UtcNow.ToString(InstallerStrings.ks());
    }
  }

  /// <summary>
  /// Like FileSetting but without a file version; used by the roaming files this program creates
  /// itself.
  /// </summary>
  public class SettingHeader
  {
    [JsonProperty(PropertyName = "update_at")]
    public string UpdateAt { get; set; }

    public SettingHeader()
    {
      UpdateAt = DateTime.UtcNow.ToString(InstallerStrings.ks());
    }

    public void RefreshUpdateTime()
    {
      UpdateAt = DateTime.UtcNow.ToString(InstallerStrings.ks());
    }
  }

  public class FontNameList
  {
    [JsonProperty(PropertyName = "setting")]
    public FileSetting Setting { get; set; }

    [JsonProperty(PropertyName = "entries")]
    public Collection<string> Fonts { get; set; }

    /// <summary>
    /// Setting and Fonts stay null unless the JSON supplies them.
    /// </summary>
    public FontNameList() { }
    public static readonly string FontNameListFilePath = Path.Combine(FontConstants.CommonAppDataFolder, FontConstants.ResourceText04);
  }

  public class FontLocationList
  {
    [JsonProperty(PropertyName = "setting")]
    public SettingHeader Setting { get; set; }

    [JsonProperty(PropertyName = "entries")]
    public Collection<FontLocationEntry> Fonts { get; set; }

    /// <summary>
    /// Unlike the read-only lists, this one starts with a fresh header and an empty list so it can
    /// be filled and written.
    /// </summary>
    public FontLocationList()
    {
      Setting = new SettingHeader();
      Fonts = new Collection<FontLocationEntry>();
    }

    public static readonly string FontLocationListFilePath = Path.Combine(FontConstants.RoamingAppDataFolder, FontConstants.ResourceText09);
  }

  public class FontLocationEntry
  {
    [JsonProperty(PropertyName = "family")]
    public string Family { get; set; }

    [JsonProperty(PropertyName = "ps_name")]
    public string PSName { get; set; }

    /// <summary>
    /// One font can list several file locations.
    /// </summary>
    [JsonProperty(PropertyName = "locations")]
    public Collection<string> Locations { get; set; }

    public FontLocationEntry()
    {
      Locations = new Collection<string>();
    }

    public FontLocationEntry(string family, string psName) : this()
    {
      Family = family;
      PSName = psName;
    }
  }

  public class SelectedFontList
  {
    [JsonProperty(PropertyName = "setting")]
    public SettingHeader Setting { get; set; }

    [JsonProperty(PropertyName = "entries")]
    public Collection<SelectedFontEntry> Fonts { get; set; }

    /// <summary>
    /// Starts with a fresh header and an empty list so it can be filled and written.
    /// </summary>
    public SelectedFontList()
    {
      Setting = new SettingHeader();
      Fonts = new Collection<SelectedFontEntry>();
    }
    public static readonly string SelectedFontListFilePath = Path.Combine(FontConstants.RoamingAppDataFolder, FontConstants.ResourceText10);
  }

  public class SelectedFontEntry
  {
    [JsonProperty(PropertyName = "family")]
    public string Family { get; set; }

    [JsonProperty(PropertyName = "ps_name")]
    public string PSName { get; set; }

    /// <summary>
    /// Records which one of a font's locations was chosen.
    /// </summary>
    [JsonProperty(PropertyName = "selected_location")]
    public string SelectedLocation { get; set; }

    public SelectedFontEntry() { }

    public SelectedFontEntry(string family, string psName, string selectedLocation) : this()
    {
      Family = family;
      PSName = psName;
      SelectedLocation = selectedLocation;
    }
  }

  public class MPFontDataList
  {
    [JsonProperty(PropertyName = "setting")]
    public FileSetting Setting { get; set; }

    [JsonProperty(PropertyName = "mp-fontdata")]
    public Collection<MPFontData> Fonts { get; set; }

    /// <summary>
    /// Setting and Fonts stay null unless the JSON supplies them.
    /// </summary>
    public MPFontDataList() { }
    public static readonly string MPFontDataFilePath = Path.Combine(FontConstants.CommonAppDataFolder, FontConstants.ResourceText07);
  }

  public class MPFontData
  {
    [JsonProperty(PropertyName = "ps_name")]
    public string PSName { get; set; }

    [JsonProperty(PropertyName = "makers")]
    public int Makers { get; set; }

    [JsonProperty(PropertyName = "langs")]
    public int Langs { get; set; }

    [JsonProperty(PropertyName = "simple_weights")]
    public string SimpleWeights { get; set; }

    [JsonProperty(PropertyName = "classifications")]
    public int Classifications { get; set; }

    [JsonProperty(PropertyName = "image_words")]
    public Collection<int> ImageWords { get; set; }

    [JsonProperty(PropertyName = "usages")]
    public Collection<int> Usages { get; set; }

    public MPFontData() { }
  }

  public class FontLibraryList
  {
    [JsonProperty(PropertyName = "setting")]
    public FileSetting Setting { get; set; }

    [JsonProperty(PropertyName = "font-library-entries")]
    public Collection<Library> Libraries { get; set; }

    /// <summary>
    /// Setting and Libraries stay null unless the JSON supplies them.
    /// </summary>
    public FontLibraryList() { }
    /// <summary>
    /// Like MPSearchData.DefaultFilePath, this is built in the common app data folder.
    /// </summary>
    public static readonly string FontLibraryListFilePath = Path.Combine(FontConstants.CommonAppDataFolder, FontConstants.ResourceText05);
  }
}

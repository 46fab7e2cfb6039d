/*
 * Gives the font list's record keys as string constants, plus the XPath that the compressed
 * font-list reader uses to find the collections node.
 */
using a;

namespace App.FontData
{
  public static class FontListKeys
  {
    public const string CollectionName = "CollectionName";
    public const string FontList = "FontList";
    public const string FullName = "FullName";
    public const string PostScriptName = "PostScriptName";
    public const string Type = "Type";
    public static readonly string FontCollectionsXPath = InstallerStrings.ko();

  }
}

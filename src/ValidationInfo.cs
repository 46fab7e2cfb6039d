/*
 * Holds the fixed limits ItemImporter checks an import against: the longest item name, and the
 * most groups, collections and fonts per collection allowed.
 */
using FKModels.Utils;

namespace App.FontData
{
    public class ValidationInfo
    {
        public int MaxCharItemName { get; }
        public int MaxNumGroup { get; }
        public int MaxNumCollection { get; }
        public int MaxNumFont { get; }
        public ValidationInfo(int maxCharItemName, int maxNumGroup, int maxNumCollection, int maxNumFont)
        {
            MaxCharItemName = maxCharItemName;
            MaxNumGroup = maxNumGroup;
            MaxNumCollection = maxNumCollection;
            MaxNumFont = maxNumFont;
        }
    }
}

/*
 * Holds saved entries: a CollectionItem keeps a list of fonts and a GroupItem keeps a list of
 * collections, so a group can't hold another group.
 */
using FKModels.Font;
using System.Collections.Generic;

namespace FKModels.Item
{
    /// <summary>
    /// A saved entry holds fonts (Collection) or collections (Group), as FontEntry's type 0 and 1.
    /// </summary>
    public enum ItemType
    {
        Collection = 0,
        Group = 1
    }

    public abstract class BaseItem
    {
        public string Name { get; set; }
    }

    public class CollectionItem : BaseItem
    {
        /// <summary>
        /// The list given to the constructor is kept by reference, so changes to it show in the
        /// item even though the property has no setter.
        /// </summary>
        public List<BaseFont> Fonts { get; }

        public CollectionItem(string name, List<BaseFont> fonts)
        {
            Name = name;
            Fonts = fonts;
        }
    }

    public class GroupItem : BaseItem
    {
        public List<CollectionItem> Collections { get; }

        public GroupItem(string name, List<CollectionItem> collections)
        {
            Name = name;
            Collections = collections;
        }
    }
}

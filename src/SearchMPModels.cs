using Newtonsoft.Json;
using System.Collections.Generic;

namespace FKModels.SearchMP
{
    /// <summary>
    /// One entry of the MP search file. Its selections are filled from the names object of the
    /// same file, keyed by Value.
    /// </summary>
    public class MPSearchEntry
    {
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonIgnore]
        public List<MPSelectionEntry> Selections { get; } = new List<MPSelectionEntry>();

        [JsonIgnore]
        public bool ShowExpandButton { get; set; }
    }

    public class MPSelectionEntry
    {
        public string Label { get; }
        public string Value { get; }

        public MPSelectionEntry(string name, string value)
        {
            Label = name;
            Value = value;
        }
    }
}

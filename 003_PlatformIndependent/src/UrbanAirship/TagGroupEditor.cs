// Stand-in for the Urban Airship plugin's TagGroupEditor (adds and removes tags in named groups), written for this game's calls.
using System.Collections.Generic;

namespace UrbanAirship
{
    public class TagGroupEditor
    {
        private readonly Dictionary<string, HashSet<string>> groups;

        internal TagGroupEditor(Dictionary<string, HashSet<string>> groups)
        {
            this.groups = groups;
        }

        public TagGroupEditor AddTag(string group, string tag)
        {
            HashSet<string> tags;
            if (!groups.TryGetValue(group, out tags))
            {
                tags = new HashSet<string>();
                groups[group] = tags;
            }
            tags.Add(tag);
            return this;
        }

        public TagGroupEditor RemoveTag(string group, string tag)
        {
            HashSet<string> tags;
            if (groups.TryGetValue(group, out tags))
            {
                tags.Remove(tag);
            }
            return this;
        }
    }
}

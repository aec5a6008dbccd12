// Stand-in for the Urban Airship plugin's TagGroupEditor (adds and removes tags in named groups; without a push service they go nowhere), written for this game's calls.
namespace UrbanAirship
{
    public class TagGroupEditor
    {
        public TagGroupEditor AddTag(string group, string tag)
        {
            return this;
        }

        public TagGroupEditor RemoveTag(string group, string tag)
        {
            return this;
        }
    }
}

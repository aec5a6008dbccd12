// Stand-in for the Urban Airship plugin's UAirship, beside the plugin's PushMessage (no push service: no channel and no push, channel or deep-link events; tags, named user and custom events are kept), written for this game's calls.
using System;
using System.Collections.Generic;

namespace UrbanAirship
{
    public class UAirship
    {
        private static readonly UAirship shared = new UAirship();

        private readonly HashSet<string> tags = new HashSet<string>();
        private readonly Dictionary<string, HashSet<string>> namedUserTagGroups = new Dictionary<string, HashSet<string>>();
        private readonly List<CustomEvent> customEvents = new List<CustomEvent>();

        private UAirship()
        {
        }

        public static UAirship Shared
        {
            get { return shared; }
        }

        public event Action<PushMessage> OnPushReceived;
        public event Action<string> OnChannelUpdated;
        public event Action<string> OnDeepLinkReceived;

        /// <summary>
        /// Null: without a push service the device never gets a channel.
        /// </summary>
        public string ChannelId
        {
            get { return null; }
        }

        public bool UserNotificationsEnabled { get; set; }

        public string NamedUserId { get; set; }

        public void AddTag(string tag)
        {
            tags.Add(tag);
        }

        public void RemoveTag(string tag)
        {
            tags.Remove(tag);
        }

        /// <summary>
        /// Each change made through the editor takes effect at once.
        /// </summary>
        public TagGroupEditor EditNamedUserTagGroups()
        {
            return new TagGroupEditor(namedUserTagGroups);
        }

        public void AddCustomEvent(CustomEvent customEvent)
        {
            customEvents.Add(customEvent);
        }
    }
}

// Stand-in for the Urban Airship plugin's UAirship, beside the plugin's PushMessage (no push service: no channel and no push, channel or deep-link events; tags and custom events go nowhere), written for this game's calls.
using System;

namespace UrbanAirship
{
    public class UAirship
    {
        private static readonly UAirship shared = new UAirship();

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
        }

        public void RemoveTag(string tag)
        {
        }

        public TagGroupEditor EditNamedUserTagGroups()
        {
            return new TagGroupEditor();
        }

        public void AddCustomEvent(CustomEvent customEvent)
        {
        }
    }
}

// Stand-in for the SmartFoxServer 2X client's events, written for this game's calls.
using System.Collections;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public BaseEvent(string type, Hashtable parameters)
        {
            Type = type;
            Params = parameters ?? new Hashtable();
        }

        public string Type { get; private set; }

        /// <summary>
        /// The event's arguments by name; a name the event does not carry reads as null.
        /// </summary>
        public Hashtable Params { get; private set; }
    }

    public class SFSEvent : BaseEvent
    {
        public const string CONNECTION_LOST = "connectionLost";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string ROOM_JOIN = "roomJoin";
        public const string PUBLIC_MESSAGE = "publicMessage";
        public const string EXTENSION_RESPONSE = "extensionResponse";

        public SFSEvent(string type, Hashtable parameters) : base(type, parameters)
        {
        }
    }
}

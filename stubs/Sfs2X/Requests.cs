// Stand-in for the SmartFoxServer 2X client's requests (a login and an extension command), written for this game's calls.
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
    }

    public class LoginRequest : IRequest
    {
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            UserName = userName;
            Password = password;
            ZoneName = zoneName;
            Parameters = parameters;
        }

        internal string UserName { get; private set; }
        internal string Password { get; private set; }
        internal string ZoneName { get; private set; }
        internal ISFSObject Parameters { get; private set; }
    }

    public class ExtensionRequest : IRequest
    {
        /// <summary>
        /// Only a command and parameters are taken. The real request also accepts an optional room
        /// and a UDP flag.
        /// </summary>
        public ExtensionRequest(string extCmd, ISFSObject parameters)
        {
            Command = extCmd;
            Parameters = parameters;
        }

        internal string Command { get; private set; }
        internal ISFSObject Parameters { get; private set; }
    }
}

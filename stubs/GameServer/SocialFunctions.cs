// Stand-in for the game's server: the chat's side of the game functions (the chat server's address handed out at sign-in).
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// The chat server (ChatServer) the host runs beside this one; a port of 0 leaves chat off.
		/// </summary>
		public string ChatHost;
		public int ChatPort;

		/// <summary>
		/// The game's settings handed out at sign-in, with the chat switched on and pointed at the chat server.
		/// </summary>
		private JObject Features()
		{
			JObject features = (JObject)Data.FeaturesJson.DeepClone();
			if (ChatPort > 0)
			{
				features["Global_Chat"] = true;
				features["Global_Chat_IP"] = ChatHost;
				features["Global_Chat_Port"] = ChatPort;
			}
			return features;
		}
	}
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class ChatTests
	{
		private readonly JobsHost m_Host;

		public ChatTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheChatOpensFromTheMapWithTheRoomsMessagesFromTheChatServer()
		{
			m_Host.ToMap();
			// The game signed in to the chat server with the chat token of its sign-in and joined the global room.
			m_Host.Until(() => Chat.NewChatInst.GetGlobalRoom() != null);
			m_Host.MapButton("ChatButton");
			m_Host.Until(() => ChatMenu.IsChatActive);
			ChatMenu chat = ChatMenu.Inst;
			Assert.Equal(LocalizationMgr.GetText("[GLOBAL_CHAT]"), chat.LiteChat.ChatTitleLabel.text);

			// A message to the room comes back from the chat server with the hero's name (as the record holds it
			// now: an earlier test may have renamed the hero), shows in the log, and is kept in the room's history
			// in the server's data folder.
			string name = (string)m_Host.Record().Hero["Name"];
			Chat.SendMessage("Well met, travellers", NewChat.ChatType.Global, new string[0], NewChat.MessageType.Normal);
			m_Host.Until(() => chat.GetComponentsInChildren<UILabel>().Any(l => l.text.EndsWith(name + "[-][/b]: Well met, travellers")));
			JArray history = JArray.Parse(File.ReadAllText(Path.Combine(m_Host.Dir, "server", "chat", Chat.NewChatInst.GetGlobalRoom().RoomId + ".json")));
			JToken sent = history.Last(m => (string)m["Body"] == "Well met, travellers");
			Assert.Equal(GWGameState.Inst.UserData.Id, (string)sent["UserId"]);
			Assert.Equal(name, (string)sent["Name"]);

			// Back hides the chat over the map, and the screen no longer shows it.
			m_Host.Press("back", 1f);
			Assert.False(ChatMenu.IsChatActive);
			Assert.DoesNotContain("Chat / ", global::Start.Device.ScreenText());
		}
	

		[Fact]
		public void ASecondPlayersMessagePopsUpOverTheMap_AndTheHerosReachesThatPlayer()
		{
			m_Host.ToMap();
			m_Host.Until(() => Chat.NewChatInst.GetGlobalRoom() != null);
			// A second real player (an earlier test's, or a new one) signs in to chat with the game's own chat client
			// as its game does at login: its user id and the chat token its sign-in handed it, at the chat server the
			// sign-in's features name, into the hero's global room. The game has no field to type a message in: both
			// players' messages are sent as the game sends its announcements.
			string users = Path.Combine(m_Host.Dir, "server", "users");
			GameServer.UserRecord other = Directory.GetFiles(users, "*.json").Select(f => JsonConvert.DeserializeObject<GameServer.UserRecord>(File.ReadAllText(f)))
				.FirstOrDefault(r => r.Username != GWGameState.Inst.UserData.Id && r.Hero["ChatToken"] != null && !string.IsNullOrEmpty((string)r.Hero["Name"]))
				?? HeroTests.SecondPlayer(m_Host, "Cedric", "chat-second");
			Features features = GWGameState.Inst.Features;
			NewChat second = new NewChat();
			List<NewChat.Message> seen = new List<NewChat.Message>();
			second.AddMessageReceivedListener((message, room) => seen.Add(message));
			second.UpdateSettings(true, features.Global_Chat_IP, features.Global_Chat_Port, string.Empty, other.Username, (string)other.Hero["ChatToken"],
				string.Empty, int.Parse(Chat.NewChatInst.GetGlobalRoom().RoomId), false, true, false);
			m_Host.Until(() => { second.Update(); return second.GetGlobalRoom() != null; }, 300);

			// Its message pops up over the hero's world map after its name.
			WorldMap map = (WorldMap)m_Host.Primary.GetTopMenu();
			second.SendMessage("Hail from the north", NewChat.ChatType.Global, new string[0], NewChat.MessageType.Normal);
			m_Host.Until(() => { second.Update(); return map.ChatMessagePopup.MessageText.text.EndsWith((string)other.Hero["Name"] + "[-][/b]: Hail from the north"); }, 300);

			// The hero's message reaches the second player with the hero's name.
			string name = (string)m_Host.Record().Hero["Name"];
			Chat.SendMessage("Well met, neighbour", NewChat.ChatType.Global, new string[0], NewChat.MessageType.Normal);
			m_Host.Until(() => { second.Update(); return seen.Any(m => !m.Old && m.Body == "Well met, neighbour" && m.Name == name && m.UserId == GWGameState.Inst.UserData.Id); }, 300);
			second.Cleanup();
		}

		[Fact]
		public void AnotherPlayerIsBlockedAndUnblocked_AndAnUnknownOneIsRefused()
		{
			m_Host.ToMap();
			GameServer.UserRecord other = HeroTests.SecondPlayer(m_Host, "Cedric", "chat-second");
			// The player's profile (as the guild's invite opens it): its block button, above the recruit button selected
			// first, blocks the player, confirmed in its dialog (block_user); the dialog that tells it closes the profile.
			GWMenuSuperSystem.Inst.LaunchHeroProfileMenu(other.Username);
			// (Once it has shown the player: until then it takes no input.)
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is ProfileMenu profile && profile.MenuTitle.text == "Cedric" && profile.BackgroundGroup.alpha >= 1f);
			m_Host.Press("wait 0", 0.5f);
			foreach (string line in new[] { "up", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => GWGameState.Inst.UserData.IsUserBlocked(other.Username));
			Assert.Equal("Cedric", (string)Assert.Single((JArray)m_Host.Record().Hero["ChatBlockList"])["Name"]);
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is WorldMap && !m_Host.Primary.Transitioning);

			// The detailed chat's settings (the chat's y, confirm) list the blocked players below the change channel
			// button selected first: the player's row unblocks it, confirmed in its dialog (unblock_user).
			OpenDetailedChat();
			foreach (string line in new[] { "down", "confirm", "right", "confirm" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => !GWGameState.Inst.UserData.IsUserBlocked(other.Username));
			Assert.Empty((JArray)m_Host.Record().Hero["ChatBlockList"]);
			m_Host.Press("confirm", 1f);
			foreach (string line in new[] { "back", "back", "back" })
				m_Host.Press(line, 1f);
			Assert.False(ChatMenu.IsChatActive);

			// A player the server keeps no record of is refused.
			GWGameState.Inst.UserData.BlockUser("nobody");
			Assert.NotNull(m_Host.ErrorShown());
			Assert.Empty((JArray)m_Host.Record().Hero["ChatBlockList"]);
			m_Host.ToMap();
		}

		[Fact]
		public void AChatPortraitIsBoughtWithGemsOnce_AndATitleTheGemsNoLongerPayForIsRefused()
		{
			m_Host.ToMap();
			int gems = (int)m_Host.Record().Hero["Gems"];
			int cost = GWGameState.Inst.EconomyModel.GetSocialItemCost(RewardType.ChatPortrait);
			int portrait = SocialMgr.Inst.GetPurchasablePortraitIds().First(id => !GWGameState.Inst.UserData.IsChatPortraitUnlocked(id));
			int title = SocialMgr.Inst.GetPurchasableTitleIds().First(id => !GWGameState.Inst.UserData.IsChatTitleUnlocked(id));
			// The debug menu's gems cheat leaves the hero the portrait's price.
			GWSubmitCheatLoader.DoRequest("gems_" + cost);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && GWGameState.Inst.UserData.Gems == cost);

			// The detailed chat's portrait tile buys the portrait (as its purchase button does): paid in gems.
			GWChatPurchaseLoader purchase = GWChatPurchaseLoader.Inst;
			purchase.SocialType = RewardType.ChatPortrait.ToString();
			purchase.SocialId = portrait;
			purchase.DoRequest();
			m_Host.Until(() => !purchase.Loading && GWGameState.Inst.UserData.IsChatPortraitUnlocked(portrait));
			Assert.Equal(0, (int)m_Host.Record().Hero["Gems"]);
			Assert.True((bool)m_Host.Record().Hero["ChatPortraits"][portrait.ToString()]);

			// Owned, it is not sold again; a title the gems left don't pay for is refused.
			purchase.DoRequest();
			Assert.Contains("owned already", m_Host.ErrorShown());
			purchase.SocialType = RewardType.ChatTitle.ToString();
			purchase.SocialId = title;
			purchase.DoRequest();
			Assert.Contains("Not enough gems", m_Host.ErrorShown());
			Assert.Null(m_Host.Record().Hero["ChatTitles"]?[title.ToString()]);

			GWSubmitCheatLoader.DoRequest("gems_" + gems);
			m_Host.Until(() => !GWSubmitCheatLoader.Inst.Loading && GWGameState.Inst.UserData.Gems == gems);
			m_Host.ToMap();
		}

		[Fact]
		public void TheDetailedChatOpensFromTheChatsMenuAndWalksItsTabs()
		{
			m_Host.ToMap();
			m_Host.Until(() => Chat.NewChatInst.GetGlobalRoom() != null);
			DetailedChatMenu detailed = OpenDetailedChat();
			Assert.Equal(Chat.NewChatInst.GetGlobalRoom().RoomId, detailed.GlobalChatRoomName.text);
			foreach (DetailedChatMenu.TabType tab in new[] { DetailedChatMenu.TabType.EmojiPacks, DetailedChatMenu.TabType.Portraits, DetailedChatMenu.TabType.Titles })
			{
				m_Host.Press("rb", 0.5f);
				Assert.Equal(tab, detailed.ActiveTab);
				Assert.True(detailed.TabButtons[(int)tab].ActivatedPanel.gameObject.activeSelf);
			}
			m_Host.Press("back", 1f);
			m_Host.Until(() => !(GWMenuSuperSystem.Inst.ChatMenuSystem.GetTopMenu() is DetailedChatMenu) && !GWMenuSuperSystem.Inst.ChatMenuSystem.Transitioning);
			// Back closes the lite chat's menu, then hides the chat.
			m_Host.Press("back", 0.5f);
			Assert.False(ChatMenu.Inst.LiteChat.HamburgerMenuActive);
			m_Host.Press("back", 1f);
			Assert.False(ChatMenu.IsChatActive);
		}

		/// <summary>From the map, the chat button, then y opens the lite chat's menu, whose first button opens the detailed chat on its settings.</summary>
		private DetailedChatMenu OpenDetailedChat()
		{
			m_Host.MapButton("ChatButton");
			m_Host.Until(() => ChatMenu.IsChatActive);
			GWMenuSystem chats = GWMenuSuperSystem.Inst.ChatMenuSystem;
			m_Host.Press("y", 0.5f);
			m_Host.Press("confirm", 0.5f);
			m_Host.Until(() => chats.GetTopMenu() is DetailedChatMenu && !chats.Transitioning);
			return (DetailedChatMenu)chats.GetTopMenu();
		}
	}
}

/*
 * Shows another player's profile as a tabbed menu. The menu data supplies a user id and,
 * optionally, user data that is already loaded. On push, a coroutine uses that data or fetches it
 * through a loader behind a loading screen. It then checks blocking in both directions and fills
 * the avatar, title, pet subtitle, level and buttons, while each ProfileMenuTab and the
 * home-kingdom background load in parallel coroutines that are all awaited before the background
 * fades in. While any load, block request or guild invite is in progress, OnControllerEvent
 * swallows every input. DidComeFromChatMenu links this menu's enter and pop to deactivating and
 * reactivating the chat menu.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


using Dalnorex.Core;
using Dalnorex.Utility;



using Diag = System.Diagnostics;

/// <summary>
/// InitialiseMenuData must run before OnPush, because RequestHeroProfile reads UserIDs without a
/// null check.
/// </summary>
public class ProfileMenu : GWTabPanelMenu
{
	/// <summary>
	/// Values are cast to and from the int tab indices used by GWTabPanelMenu; Count is one past
	/// the last real tab.
	/// </summary>
	public enum ProfileTabs
	{
		Stats			= 0,
		PvP				= 1,
		Underworld		= 2,
		
		Count			= 3,
	}

	/// <summary>
	/// Every constructor sets UserID. At most one of UserData and GuildUserData is set. Only a
	/// non-null UserData skips the server load in RequestHeroProfile, so the guild-member
	/// constructor still leads to a fetch by UserID.
	/// </summary>
	public class IDs : GWMenuData
	{
		public string			UserID;
		public GWUserData		UserData;
		public UserGuildResponseUsers		GuildUserData;

		public IDs(string idCode)
		{
			UserID = idCode;
			UserData = null;
			GuildUserData = null;
		}

		public IDs(UserGuildResponseUsers guildUserData)
		{
			// A null guildUserData throws here, because its Id is read before anything else.
			UserID = guildUserData.Id;
			UserData = null;
			GuildUserData = guildUserData;
		}

		public IDs(GWUserData userData)
		{
			UserID = userData.Id;
			UserData = userData;
			GuildUserData = null;
		}
	}

	[HideInInspector]
	public ProfileTabs		ActiveTab;
	public ProfileTabs		InitialTab;
	/// <summary>
	/// OnPush overwrites any earlier value with false. OnEnter and OnPop read the flag to
	/// deactivate and reactivate the chat menu.
	/// </summary>
	public bool				DidComeFromChatMenu { get; set; }
	[HideInInspector]
	public GWUserData		HeroProfileData;
	[HideInInspector]
	public IDs				UserIDs;

	public UILabel			MenuTitle;
	public UILabel			PetSubtitle;
	public UIWidget			BackgroundGroup;
	public UITexture		BackgroundTexture;
	public UIWidget			CutoutWidget;
	public Transform		HeroAvatarAnchor;
	public GameObject		AvatarPrefab;
	public GWMenu			PuzzleIntroPrefab;
	public GameObject		GuildInvitePrefab;
	public GWButton			FightButton;
	public GWButton			RecruitButton;
	public GWButton			FriendsButton;
	public GWButton			BlockButton;
	public GameObject		OnlineProfilePromptGroup;

	public UILabel			PlayerLevel;
	/// <summary>
	/// The win streak must be strictly greater than this value: with the default of 1, a streak of
	/// 2 is described and a streak of 1 is not.
	/// </summary>
	public int				PvPWinsBeforeWinStreakDescription = 1;
	public UnityEngine.Color			CountsColour = UnityEngine.Color.yellow;
	public float			AvatarScale = 2.5f;

	private Avatar			avatar;
	/// <summary>
	/// Static, so it is shared by every ProfileMenu instance; it gates OnFightButtonPressed and
	/// sets FightButton.Disabled.
	/// </summary>
	public static bool		CanFightOpponent = true;
	/// <summary>
	/// True while RequestHeroProfile runs; it rejects a second concurrent load and blocks
	/// controller input.
	/// </summary>
	private bool			requestingProfileData;
	/// <summary>
	/// Unity's bool conversion of a destroyed GameObject is false, so input unblocks once the
	/// invite object is destroyed.
	/// </summary>
	private GameObject		activeGuildInvite;
	private bool			blockInput;
	/// <summary>
	/// Non-null only when this menu was pushed on the chat menu system, so that dialogs and invites
	/// open on that same system.
	/// </summary>
	private GWMenuSystem	messagePopupMenuSystem;

	/// <summary>
	/// Kept as a field so the texture-loaded callback can read its FileName and FileBase after the
	/// load completes.
	/// </summary>
	private AssetBundleLink		  UserHomeKingdomBundleLink;
	
	#region GWTabPanelMenu_Overrides
	/// <summary>
	/// The casts do no range check, so an int outside 0..Count yields an enum value with no named
	/// tab.
	/// </summary>
	public override int ActiveTabIndex
	{
		get
		{
			return (int) ActiveTab;
		}

		set
		{
			ActiveTab = (ProfileTabs)value;
		}
	}

	public override int InitialTabIndex
	{
		get
		{
			return (int) InitialTab;
		}

		set
		{
			InitialTab = (ProfileTabs)value;
		}
	}

	/// <summary>
	/// A null menuData casts to null without throwing. A non-IDs object throws; the exception is
	/// logged and reported, and UserIDs keeps its previous value.
	/// </summary>
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		try
		{
			UserIDs		= (IDs) menuData;
		}
		catch (Exception e)
		{
			Debug.LogError("Profile Menu initialise menu data exception: " + e.Message);
			Port.GoWUtilities.SendError(e);
		}
	}

	/// <summary>
	/// base.OnPush is not called here; RequestHeroProfile calls it only after the profile is
	/// filled, so a blocked or missing profile never reaches it.
	/// </summary>
	public override void OnPush()
	{
		DidComeFromChatMenu = false;
		messagePopupMenuSystem = (MenuSystem == GWMenuSuperSystem.Inst.ChatMenuSystem) ? MenuSystem : null;

		OnlineProfilePromptGroup.SetActive(false);

		StartCoroutine(RequestHeroProfile());
	}

	public override void OnEnter()
	{
		base.OnEnter();
		GWMenuSystem.DisableChatMenu = true;
		if (DidComeFromChatMenu)
		{
			GWMenuSuperSystem.Inst.ChatMenu.OnDeactivated();
		}
	}

	public override void OnExit()
	{
		base.OnExit();
		GWMenuSystem.DisableChatMenu = false;
	}

	/// <summary>
	/// Forwards OnPop to every tab whose panel is a ProfileMenuTab and skips null buttons; the
	/// Stats tab uses this to return its pooled guild shield.
	/// </summary>
	public override void OnPop()
	{
		base.OnPop();

		if (DidComeFromChatMenu && GWMenuSuperSystem.Inst.ChatMenu != null)
		{
			GWMenuSuperSystem.Inst.ChatMenu.OnActivated();
		}

		for (int i = 0; i < TabButtons.Count; i++)
		{
			if (TabButtons[i] == null)
			{
				continue;
			}

			ProfileMenuTab tabMenu	= TabButtons[i].ActivatedPanel as ProfileMenuTab;
			if (tabMenu == null)
			{
				continue;
			}

			tabMenu.OnPop();
		}
	}

	public override void OnConfirmButtonEvent(ControllerEvent controllerEvent)
	{
		base.OnConfirmButtonEvent(controllerEvent);
	}

	/// <summary>
	/// Order matters. Busy states swallow everything. Then the active tab gets pressed events
	/// first, a move onto a disabled button is swallowed, and back closes the menu. Anything not
	/// handled here, including non-pressed events, falls through to base.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (activeGuildInvite || requestingProfileData || blockInput)
		{
			return true;
		}
		else if (controllerEvent.IsPressedEvent)
		{
			// send the event to the active tab to handle first
			if (ActivePanel.OnControllerEvent(controllerEvent))
			{
				return true;
			}

			// if the button was a d-pad button
			if (controllerEvent.IsDPadButton)
			{
				// Finds the element the d-pad would move to from the current selection; if it is a
				// disabled button the event is consumed, so the selection stays put.
				GWButton button	= HelperFunctions.GetLinkedMenuElement(SelectedElement, controllerEvent.Button) as GWButton;
				if (button != null && button.Disabled)
				{
					// don't allow selection of a disabled button
					return true;
				}
			}

			if (controllerEvent.IsBackButton)
			{
				OnBackButtonEvent(controllerEvent);

				return true;
			}
			else if (controllerEvent.Button == GameController.Buttons.DPadUp)
			{
				// When moving up onto BlockButton, its down link is pointed at the element the
				// user came from, so pressing down returns there.
				if (SelectedElement.LinkUp == BlockButton)
				{
					// link the block button back down to the button already selected
					BlockButton.LinkDown = SelectedElement;
				}
			}
		}

		return base.OnControllerEvent(controllerEvent);
	}
	#endregion

	public void OnFightButtonPressed()
	{
		if (CanFightOpponent)
		{
			// The coroutine runs on the game-state object rather than this menu. A Unity coroutine
			// stops if its owner is disabled or destroyed, and FightPlayer pushes another menu
			// while it runs.
			GWGameState.Inst.StartCoroutine(FightPlayer());	
		}
	}

	public void OnRecruitButtonPressed()
	{
		// The returned object is stored so that OnControllerEvent ignores input while the invite
		// exists.
		activeGuildInvite = GWGuildInvite.SendGuildInvite(GuildInvitePrefab, HeroProfileData.NameCode, HeroProfileData.Name, messagePopupMenuSystem);
	}

	public void OnBlockButtonPressed()
	{
		if (HeroProfileData != null)
		{
			// at the moment the only action we can do is block user
			MessageDialog.ShowMessage
			(	"[BLOCK_PLAYER]"
			,	LocalizationMgr.GetText("[BLOCK_PLAYER_CONFIRMATION_MESSAGE]", HeroProfileData.Name)
			,	"[NO_THANKS]"
			,	"[CONFIRM]"
			,	delegate(int results)
				{
					// Only a result of 1 starts the block; any other result closes the dialog and
					// does nothing.
					if (results == 1)
					{
						StartCoroutine(BlockUser());
					}
				}
			,	null
			,	null
			,	messagePopupMenuSystem
			);
		}
	}

	public void OnFriendsButtonPressed()
	{
	}

	/// <summary>
	/// Success is judged by querying IsUserBlocked after the server call. On failure nothing is
	/// shown; either way blockInput is cleared at the end.
	/// </summary>
	private IEnumerator BlockUser()
	{
		blockInput = true;

		// block the user on the server side
		yield return GWGameState.Inst.UserData.BlockUser(HeroProfileData.Id);

		if (GWGameState.Inst.UserData.IsUserBlocked(HeroProfileData.Id))
		{
			// show the user block was sucessful
			MessageDialog.ShowMessage
			(	"[PLAYER_BLOCKED]"
			,	LocalizationMgr.GetText("[BLOCK_PLAYER_POST_MESSAGE]", HeroProfileData.Name)
			,	"[OK]"
			,	null
			,	delegate(int results)
				{
					// Simulates pressing East, which is passed to OnBackButtonEvent to close the
					// profile once the dialog is dismissed.
					ControllerEvent controllerEvent = new ControllerEvent();
					controllerEvent.Button	= GameController.Buttons.East;
					OnBackButtonEvent(controllerEvent);					
				}
			,	null
			,	null
			,	messagePopupMenuSystem
			);
		}

		blockInput	= false;
	}

	private IEnumerator FightPlayer()
	{
		// The viewed player becomes the PvP opponent, and their defence team becomes the defending
		// team, before the battle intro is pushed.
		HeroProfileData.IsPvPData = true;
		GWGameState.Inst.PvPUserData = HeroProfileData;
		GWGameState.Inst.SetDefendingTeam(HeroProfileData.GetDefenseTeam());
		GWGameState.Inst.BattleMode = GWGameState.BattleModes.PvP;
		GWGameState.Inst.IsInvade = true;
		GWGameState.Inst.IsTraining = true;
		GWGameState.Inst.IsGuildWar = false;
		GWGameState.Inst.IsCasual = false;

		// the poping of a ProfileMenu will reset this flag to false, so make sure we rememeber to force it back to true.
		bool cache_didComeFromChatMenu = DidComeFromChatMenu;
		DidComeFromChatMenu = false;
		// The push is awaited, so DidComeFromChatMenu stays false for the whole push and is
		// restored only if it was true before.
		yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.Battle));
		if (cache_didComeFromChatMenu)
		{
			DidComeFromChatMenu = cache_didComeFromChatMenu;
		}
	}

	private IEnumerator RequestHeroProfile()
	{
		// Guards against a second concurrent load. The flag is cleared on every exit path,
		// including the two blocked-player branches.
		if (requestingProfileData)
		{
			yield break;
		}

		// Hidden until the fade at the end; on the blocked and not-found paths it stays at alpha
		// zero.
		BackgroundGroup.alpha	= 0.0f;
		requestingProfileData	= true;

		HeroProfileData	= UserIDs.UserData;
		if (HeroProfileData == null)
		{
			// show heroes that are not from the server via user uniqueId
			GWGetHeroProfileLoader heroProfileLoader= GWLoaderMgr.Inst.GetLoader(typeof(GWGetHeroProfileLoader)) as GWGetHeroProfileLoader;
			heroProfileLoader.userID = UserIDs.UserID;
			// Waits for the loader behind the loading screen; a failed load leaves ProfileData
			// null and HeroProfileData stays null.
			yield return DoWithLoadingScreen(heroProfileLoader.Load());

			// check the request was successful
			if (heroProfileLoader.ProfileData != null)
			{
				HeroProfileData	= heroProfileLoader.ProfileData;
			}
		}

		if (HeroProfileData != null)
		{
			// Checked before our own block list, so when both sides have blocked each other the
			// user sees "not found".
			if (GWGameState.Inst.UserData.IsUserBlockedBy(HeroProfileData.Id))
			{
				// this player has blocked us, so act as if they couldn't be found
				MessageDialog.ShowMessage
				(	"[ERROR]"
				,	"[ERROR_COULD_NOT_FIND_PLAYER]"
				,	"[OK]"
				,	null
				,	delegate(int results)
					{
						OnBackButtonEvent(new ControllerEvent() { Button = GameController.Buttons.East });
					}
				,	null
				,	null
				,	messagePopupMenuSystem
				);				
				requestingProfileData	= false;
				yield break;
			}
			else if (GWGameState.Inst.UserData.IsUserBlocked(HeroProfileData.Id))
			{
				// we have blocked this player, so don't show their profile
				MessageDialog.ShowMessage
				(	"[PLAYER_BLOCKED]"
				,	"[PROFILE_BLOCK_ERROR]"
				,	"[OK]"
				,	null
				,	delegate(int results)
					{
						OnBackButtonEvent(new ControllerEvent() { Button = GameController.Buttons.East });
					}
				,	null
				,	null
				,	messagePopupMenuSystem
				);				
				requestingProfileData	= false;
				yield break;
			}

			// update block and message buttons
			BlockButton.Disabled						= HeroProfileData.Id == GWGameState.Inst.UserData.Id;

			// call the update profile data
			yield return StartCoroutine(UpdateProfileData(HeroProfileData));

			base.OnPush();

			// fade in the background of the profile.
			yield return HelperFunctions.FadeWidget(BackgroundGroup, 0.0f, 1.0f, 0.25f);
		}
		else
		{
			// close the menu since we don't have anything to show
			OnBackButtonEvent(new ControllerEvent() { Button = GameController.Buttons.East });
		}

		// The blocked-player branches above clear this themselves before their yield break.
		requestingProfileData	= false;
	}

	/// <summary>
	/// Labels and buttons are set at once. Every texture and tab load is started first and
	/// collected in runningCoroutines, so the final wait lasts about as long as the slowest load
	/// rather than their sum.
	/// </summary>
	private IEnumerator UpdateProfileData(GWUserData userData)
	{
		if (userData == null)
		{
			// character data does not exist
			yield break;
		}

		// setup the Hero Avatar
		if (null == avatar)
		{
			// The avatar is created on the first load only and re-initialised on later loads.
			GameObject avatarObject	= ((GameObject) gameObject.InstantiateChildGameObject(AvatarPrefab));
			avatar					= avatarObject.GetComponent<Avatar>();
		}
		
		avatar.Init(userData, HeroAvatarAnchor, 0.0f, 0.0f, AvatarScale);
		avatar.SetDepth(30);

		List<Coroutine> runningCoroutines = new List<Coroutine>();

		for (int i = 0; i < TabButtons.Count; i++)
		{
			// Precedence makes this read as (panel as ProfileMenuTab) != null, so panels of other
			// types are skipped.
			if (TabButtons[i] != null && TabButtons[i].ActivatedPanel as ProfileMenuTab != null)
			{
				runningCoroutines.Add((TabButtons[i].ActivatedPanel as ProfileMenuTab).InitProfileData(userData));
			}
		}
		
		// setup the home kingdom background
		KingdomData userHomeKingdom = KingdomDataMgr.Inst.GetKingdomData(userData.HomeKingdomId);
		// An unknown home kingdom skips both the background texture and the particle effect,
		// leaving any previous background in place.
		if (userHomeKingdom != null)
		{
			// load the kingdom bg
			UserHomeKingdomBundleLink = new AssetBundleLink(HelperFunctions.GetBackgroundTextureFilePath(userHomeKingdom.FileBase), userHomeKingdom.FileBase);

			runningCoroutines.Add
			( GWTextureManager.Inst.LoadTexture
				(UserHomeKingdomBundleLink.FileName
				,	null
				,	null
				,	false
				,	false
				,	default(Rect)
				,	
					delegate
					{
						HelperFunctions.SetTextureCutout(new UITexture[] { BackgroundTexture }, CutoutWidget, UserHomeKingdomBundleLink.FileName, UserHomeKingdomBundleLink.FileBase);
					}
				, true
				)
			);

			// show the kingdom's particle effect over the background
			KingdomParticleEffect particleEffectPrefab = KingdomParticleEffectMgr.Inst.GetKingdomParticleEffect(UserHomeKingdomBundleLink.FileBase);
			if (particleEffectPrefab != null)
			{
				// A new effect is parented to BackgroundTexture on every load where the kingdom
				// has one.
				KingdomParticleEffect particleEffect = GameObjectExtension.InstantiateChild<KingdomParticleEffect>(BackgroundTexture.gameObject, particleEffectPrefab, null);
				runningCoroutines.Add(particleEffect.Init(BackgroundTexture, -1));
			}
		}

		MenuTitle.text = userData.Name;

		// Pet ids below START_PET_ID_INDEX mean no pet is equipped, and the subtitle is hidden.
		bool hasPetEquipped = userData.EquippedPetId >= PetData.START_PET_ID_INDEX;
		PetSubtitle.gameObject.SetActive(hasPetEquipped);

		if (hasPetEquipped)
		{
			string petName = string.Empty;

			// The player's custom pet name takes priority; the pet's localised name is the
			// fallback.
			PetDataProgress	progress = userData.GetPetProgress(userData.EquippedPetId);
			if (progress != null && !string.IsNullOrEmpty(progress.CustomName))
			{
				petName = progress.CustomName;
			}
			
			if (string.IsNullOrEmpty(petName))
			{
				PetData data = PetDataMgr.Inst.GetPetData(userData.EquippedPetId);
				if (data != null)
				{
					petName = data.LocalizedName;
				}
				else
				{
					// With no pet data the subtitle is hidden, though TextId below still runs with
					// an empty name.
					PetSubtitle.gameObject.SetActive(false);
				}
			}

			PetSubtitle.TextId("[AND_PET_NAME]", petName);
		}

		PlayerLevel.TextId("[LEVEL_NUMBER]", HelperFunctions.LocalizeInt(userData.Level));

		// update fight button
		FightButton.Disabled		= !CanFightOpponent;

		// update the invite recruit button
		RecruitButton.Disabled		= (userData.NameCode == GWGameState.Inst.UserData.NameCode) || !GWGameState.Inst.UserData.IsInGuild;

		// wait for all the parallel coroutines to be completed
		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}
		runningCoroutines.Clear();
	}

	/// <summary>
	/// Picks a heading tier from the level: 100 and up gives 3, 50 to 99 gives 2, 10 to 49 gives 1,
	/// and anything lower gives 0. For example, level 57 looks up [PROFILE_HEADING_2] with the
	/// name.
	/// </summary>
	private string GetProfileTitle(string characterName, int level)
	{
		string title			= string.Empty;

		int titleId				= 0;
		if(100 <= level)
		{
			titleId				= 3;
		}
		else if(50 <= level)
		{
			titleId				= 2;
		}
		else if(10 <= level)
		{
			titleId				= 1;
		}

		title					= LocalizationMgr.GetText("[PROFILE_HEADING_" + titleId.ToString() + "]", characterName);

		return title;
	}

	/// <summary>
	/// Builds up to three sentences, each followed by a space, so the result is empty or ends in a
	/// space. The guild sentence needs a name that is neither empty nor "none", and a null join
	/// time becomes 0. The last-seen sentence needs LastPlayed &gt; 0 and a known current kingdom.
	/// </summary>
	private string GetDescription(GWUserData userData)
	{
		string description			= string.Empty;

		// build the PvP guild message
		string guildName			= userData.GuildName;

		if (!string.IsNullOrEmpty(guildName) && guildName != "none")
		{
			description				+= LocalizationMgr.GetText("[MEMBER_OF_GUILD]", guildName,
																HelperFunctions.UTCTimeToShortTimePeriodString(userData.GuildJoinTime.GetValueOrDefault(0))) + " ";
		}

		if (userData.LastPlayed > 0 )
		{
			string timeAgo			= HelperFunctions.UTCTimeToShortTimePeriodString(userData.LastPlayed);
			KingdomData kingdom		= KingdomDataMgr.Inst.GetKingdomData(userData.CurrentKingdomId);
			if (kingdom != null)
			{
				description			+= LocalizationMgr.GetText("[LAST_SEEN_IN]", timeAgo, LocalizationMgr.GetText(kingdom.Name)) + " ";
			}
		}
		
		// write about the player's win streak
		if (userData.PvPWinStreak > PvPWinsBeforeWinStreakDescription)
		{
			description				+= LocalizationMgr.GetText("[CURRENTLY_UNDEFEATED]", userData.PvPWinStreak) + " ";
		}

		return description;
	}

	public void LaunchGuildProfileMenu()
	{
		// HeroProfileData must be loaded; the Stats tab calls this from its North button.
		GWMenuSuperSystem.Inst.LaunchGuildProfileMenu(HeroProfileData.GuildId, MenuSystem);
	}
}

/*
 * Keeps the shared menu kingdom backdrop matched to a chosen mode. Each frame, RefreshKingdomId
 * maps Mode to a kingdom id. That id comes from the user's home or current kingdom, or from a
 * fixed per-mode constant. The KingdomId setter calls Refresh only when the id changes, and
 * Refresh gives the menu backdrop either a fixed backdrop name for special modes or the kingdom
 * data looked up by id. RandomKingdom mode rolls once between the special modes and the released
 * kingdoms, then replaces Mode with the result.
 */
using UnityEngine;

public class SetKingdomBackdrop : MonoBehaviour
{
	public enum SetKingdomMode
	{
		HomeKingdom,
		CurrentKingdom,
		Guild,
		GuildWars,
		Soulforge,
		Dungeon,
		Store,
		Arena,
		TreasureHunt,
		AlchemyLab,
		RaidBoss,
		Invasion,
		Bounty,
		Vault,
		PetRescue,
		ClassEvent,
		DelveEvent,
		TowerOfDoom,
		RandomKingdom,

		/// <summary>
		/// Sentinel one past the last real mode: its integer value is the number of modes (19). It
		/// is used for range checks and the random roll, and it is assigned to Mode when a real
		/// kingdom is rolled, so that no case in RefreshKingdomId matches and Refresh takes its
		/// default branch.
		/// </summary>
		Count
	}

	/// <summary>
	/// Within this class Refresh never reads these ids for the special modes; they only make the
	/// KingdomId setter see a change when the mode switches.
	/// </summary>
	public const int GUILD_KINGDOM_ID = 0;
	public const int GUILD_WARS_KINGDOM_ID = 1;
	public const int SOULFORGE_KINGDOM_ID = 2;
	public const int DUNGEON_KINGDOM_ID = 3;
	public const int STORE_KINGDOM_ID = 4;
	public const int ARENA_KINGDOM_ID = 5;
	public const int TREASURE_HUNT_KINGDOM_ID = 6;
	public const int ALCHEMY_LAB_KINGDOM_ID = 7;
	public const int RAID_BOSS_KINGDOM_ID = 8;
	public const int INVASION_KINGDOM_ID = 9;
	public const int BOUNTY_KINGDOM_ID = 10;
	public const int VAULT_KINGDOM_ID = 11;
	public const int PET_RESCUE_ID = 12;
	public const int CLASS_EVENT_ID = 13;
	public const int DELVE_EVENT_ID = 14;
	public const int TOWEROFDOOM_EVENT_ID = 15;
	public const int RANDOM_KINGDOM_ID = 16;

	/// <summary>
	/// Names passed to the menu backdrop's SetKingdom for the special modes and returned by
	/// GetLiveEventsBackgroundName; the class event uses the same name as the arena.
	/// </summary>
	public const string GUILD_KINGDOM_BACKDROP_NAME = "Guild";
	public const string GUILD_WARS_KINGDOM_BACKDROP_NAME = "GuildWars";
	public const string SOULFORGE_KINGDOM_BACKDROP_NAME = "Soulforge";
	public const string DUNGEON_KINGDOM_BACKDROP_NAME = "Dungeon";
	public const string STORE_KINGDOM_BACKDROP_NAME = "Store";
	public const string ARENA_KINGDOM_BACKDROP_NAME = "Arena";
	public const string TREASURE_HUNT_KINGDOM_BACKDROP_NAME = "TreasureHunt";
	public const string ALCHEMY_LAB_KINGDOM_BACKDROP_NAME = "AlchemyLab";
	public const string RAID_BOSS_KINGDOM_BACKDROP_NAME = "RaidBoss";
	public const string INVASION_KINGDOM_BACKDROP_NAME = "Invasion";
	public const string BOUNTY_KINGDOM_BACKDROP_NAME = "Bounty";
	public const string VAULT_KINGDOM_BACKDROP_NAME = "Vault";
	public const string PET_RESCUE_BACKDROP_NAME = "PetRescue";
	public const string CLASS_EVENT_BACKDROP_NAME = "Arena";
	public const string DELVE_EVENT_KINGDOM_BACKDROP_NAME = "Delve";
	public const string TOWER_OF_DOOM_BACKGDROP_NAME = "TowerOfDoom";

	public SetKingdomMode Mode;
	
	/// <summary>
	/// Starts at -1 so that the first id assigned, if it is not -1, passes the change check and
	/// triggers Refresh.
	/// </summary>
	private int _KingdomId = -1;
	/// <summary>
	/// Set while a random roll is in effect; it blocks further rolls until the delayed reset queued
	/// in SetRandomKingdomBackground clears it.
	/// </summary>
	private bool hasSetRandomKingdom;
	
	public int KingdomId
	{
		get
		{
			return _KingdomId;
		}
		
		// Assigning the value it already holds does nothing, which keeps the per-frame polling in
		// Update from redrawing the backdrop every frame.
		private set
		{
			if (value != _KingdomId)
			{
				_KingdomId = value;
				Refresh();
			}
		}
	}
	
	
	private void Start()
	{
		int modeIndex = (int)Mode;

		// An out-of-range Mode, including the Count sentinel, falls back to CurrentKingdom before
		// the first id lookup.
		if (modeIndex < 0 || modeIndex >= (int)SetKingdomMode.Count)
		{
			Mode = SetKingdomMode.CurrentKingdom;
		}

		RefreshKingdomId();
	}


	/// <summary>
	/// Polls every frame, so a change to the user's home or current kingdom id reaches the backdrop
	/// on a later frame without any call from outside.
	/// </summary>
	private void Update()
	{
		RefreshKingdomId();
	}
	
	
	public void RefreshKingdomId()
	{
		// Until user data exists no id is assigned, so no backdrop is set.
		if (GWGameState.Inst.UserData == null)
		{
			return;
		}
		switch (Mode)
		{
			case SetKingdomMode.HomeKingdom:
				KingdomId = GWGameState.Inst.UserData.HomeKingdomId;
				break;


			case SetKingdomMode.CurrentKingdom:
				KingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
				break;
				
			// Leaves KingdomId to the roll, which also replaces Mode; afterwards this case is
			// reached again only if the roll picked RandomKingdom itself.
			case SetKingdomMode.RandomKingdom:
				SetRandomKingdomBackground();
				break;

			case SetKingdomMode.Guild:
				KingdomId = GUILD_KINGDOM_ID;
				break;

			case SetKingdomMode.GuildWars:
				KingdomId = GUILD_WARS_KINGDOM_ID;
				break;

			case SetKingdomMode.Soulforge:
				KingdomId = SOULFORGE_KINGDOM_ID;
				break;

			case SetKingdomMode.Dungeon:
				KingdomId = DUNGEON_KINGDOM_ID;
				break;

			case SetKingdomMode.Store:
				KingdomId = STORE_KINGDOM_ID;
				break;

			case SetKingdomMode.Arena:
				KingdomId = ARENA_KINGDOM_ID;
				break;

			case SetKingdomMode.AlchemyLab:
				KingdomId = ALCHEMY_LAB_KINGDOM_ID;
				break;

			case SetKingdomMode.TreasureHunt:
				KingdomId = TREASURE_HUNT_KINGDOM_ID;
				break;

			case SetKingdomMode.RaidBoss:
				KingdomId = RAID_BOSS_KINGDOM_ID;
				break;

			case SetKingdomMode.Invasion:
				KingdomId = INVASION_KINGDOM_ID;
				break;
			case SetKingdomMode.Bounty:
				KingdomId = BOUNTY_KINGDOM_ID;
				break;
			case SetKingdomMode.Vault:
				KingdomId = VAULT_KINGDOM_ID;
				break;
			case SetKingdomMode.PetRescue:
				KingdomId = PET_RESCUE_ID;
				break;
			case SetKingdomMode.ClassEvent:
				KingdomId = CLASS_EVENT_ID;
				break;
			case SetKingdomMode.DelveEvent:
				KingdomId = DELVE_EVENT_ID;
				break;
			case SetKingdomMode.TowerOfDoom:
				KingdomId = TOWEROFDOOM_EVENT_ID;
				break;
		}
	}


	public void Refresh()
	{
		// Does nothing while the component is disabled, so an id change made then leaves the
		// backdrop as it was.
		if (!enabled)
		{
			return;
		}
		
		switch (Mode)
		{
			case SetKingdomMode.Guild:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(GUILD_KINGDOM_BACKDROP_NAME);	// guild hall
				break;

			case SetKingdomMode.GuildWars:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(GUILD_WARS_KINGDOM_BACKDROP_NAME);	// guild wars
				break;

			case SetKingdomMode.Soulforge:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(SOULFORGE_KINGDOM_BACKDROP_NAME);	// soul forge
				break;

			case SetKingdomMode.Dungeon:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(DUNGEON_KINGDOM_BACKDROP_NAME);	// dungeon
				break;

			case SetKingdomMode.Store:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(STORE_KINGDOM_BACKDROP_NAME);	// store
				break;

			case SetKingdomMode.Arena:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(ARENA_KINGDOM_BACKDROP_NAME);	// arena
				break;
			case SetKingdomMode.AlchemyLab:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(ALCHEMY_LAB_KINGDOM_BACKDROP_NAME);	// alchemy lab
				break;

			case SetKingdomMode.TreasureHunt:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(TREASURE_HUNT_KINGDOM_BACKDROP_NAME);	// treasure hunt
				break;

			case SetKingdomMode.RaidBoss:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(RAID_BOSS_KINGDOM_BACKDROP_NAME);	// raid boss
				break;

			case SetKingdomMode.Invasion:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(INVASION_KINGDOM_BACKDROP_NAME);	// invasion
				break;

			case SetKingdomMode.Bounty:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(BOUNTY_KINGDOM_BACKDROP_NAME);	// bounty
				break;

			case SetKingdomMode.Vault:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(VAULT_KINGDOM_BACKDROP_NAME);	// vault
				break;

			case SetKingdomMode.PetRescue:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(PET_RESCUE_BACKDROP_NAME);	// pet rescue
				break;

			case SetKingdomMode.ClassEvent:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(CLASS_EVENT_BACKDROP_NAME);	// class event
				break;

			case SetKingdomMode.DelveEvent:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(DELVE_EVENT_KINGDOM_BACKDROP_NAME);	// delve event
				break;

			case SetKingdomMode.TowerOfDoom:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(TOWER_OF_DOOM_BACKGDROP_NAME);	// TOD
				break;

			// HomeKingdom, CurrentKingdom, RandomKingdom and the Count sentinel land here and show
			// the kingdom data for KingdomId.
			default:
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(GWGameState.Inst.KingdomDataMgr.GetKingdomData(KingdomId));
				break;
		}
	}
	
	
	/// <summary>
	/// Rolls one index over the special modes plus the kingdoms in use. For example, with 30
	/// kingdoms in use numBGs is 19 + 30 = 49: a roll of 0 to 18 becomes that mode, while 19 to 48
	/// picks a released kingdom through GetRandomReleasedKingdom, which does not use the rolled
	/// index.
	/// </summary>
	private void SetRandomKingdomBackground(float timeBeforeRefreshDelay = 5.0f)
	{
		if (hasSetRandomKingdom)
		{
			return;
		}

		hasSetRandomKingdom = true;

		int numSpecialBGs = (int)SetKingdomMode.Count;
		int numBGs = KingdomDataMgr.Inst.GetNumKingdomsUsed()
					+ numSpecialBGs;

		// Random.Range with int arguments excludes the upper bound, so the index runs from 0 to
		// numBGs - 1.
		int randomIndex = Random.Range(0, numBGs);

		if (randomIndex < numSpecialBGs)
		{
			// Mode is set before RefreshKingdomId so that its switch uses the rolled mode; a roll
			// of HomeKingdom or CurrentKingdom then tracks the user's kingdom from then on.
			Mode = (SetKingdomMode)randomIndex;
			RefreshKingdomId();
		}
		else
		{
			Mode = SetKingdomMode.Count;	// Past the end of the modes, so Refresh uses the kingdom data.

			KingdomData newKingdom = KingdomDataMgr.Inst.GetRandomReleasedKingdom();

			// If no kingdom is returned, KingdomId stays as before and, with Mode at Count, later
			// RefreshKingdomId calls assign nothing.
			if (newKingdom != null)
			{
				KingdomId = newKingdom.Id;
			}
		}
		
		// Clears the flag after the delay (5 seconds by default); this matters only while Mode is
		// still RandomKingdom, since no other mode calls this method.
		HelperFunctions.DoActionAfterDelay(() => { hasSetRandomKingdom = false; }, timeBeforeRefreshDelay);
	}
	
	/// <summary>
	/// Maps a live event type to its backdrop name; any other type falls back to the guild wars
	/// backdrop.
	/// </summary>
	public static string GetLiveEventsBackgroundName( LiveEventsData.EventType eventType )
	{
		switch( eventType )
		{
			case LiveEventsData.EventType.GuildWars: return GUILD_WARS_KINGDOM_BACKDROP_NAME;
			case LiveEventsData.EventType.RaidBoss: return RAID_BOSS_KINGDOM_BACKDROP_NAME;
			case LiveEventsData.EventType.Invasion: return INVASION_KINGDOM_BACKDROP_NAME;
			case LiveEventsData.EventType.Vault: return VAULT_KINGDOM_BACKDROP_NAME;
			case LiveEventsData.EventType.Bounty: return BOUNTY_KINGDOM_BACKDROP_NAME;
			case LiveEventsData.EventType.PetRescue: return PET_RESCUE_BACKDROP_NAME;
			case LiveEventsData.EventType.Class: return CLASS_EVENT_BACKDROP_NAME;
			case LiveEventsData.EventType.Delve: return DELVE_EVENT_KINGDOM_BACKDROP_NAME;
			case LiveEventsData.EventType.TowerOfDoom: return TOWER_OF_DOOM_BACKGDROP_NAME;
			default:					return GUILD_WARS_KINGDOM_BACKDROP_NAME;
		}
	}

	/// <summary>
	/// Mode counterpart of GetLiveEventsBackgroundName for the same event types; unlisted types
	/// fall back to CurrentKingdom rather than GuildWars.
	/// </summary>
	public static SetKingdomMode GetLiveEventsBackgroundMode(LiveEventsData.EventType eventType)
	{
		switch (eventType)
		{
			case LiveEventsData.EventType.GuildWars: return SetKingdomMode.GuildWars;
			case LiveEventsData.EventType.RaidBoss: return SetKingdomMode.RaidBoss;
			case LiveEventsData.EventType.Invasion: return SetKingdomMode.Invasion;
			case LiveEventsData.EventType.Vault: return SetKingdomMode.Vault;
			case LiveEventsData.EventType.Bounty: return SetKingdomMode.Bounty;
			case LiveEventsData.EventType.PetRescue: return SetKingdomMode.PetRescue;
			case LiveEventsData.EventType.Class: return SetKingdomMode.ClassEvent;
			case LiveEventsData.EventType.Delve: return SetKingdomMode.DelveEvent;
			case LiveEventsData.EventType.TowerOfDoom: return SetKingdomMode.TowerOfDoom;
			default: return SetKingdomMode.CurrentKingdom;
		}
	}
}

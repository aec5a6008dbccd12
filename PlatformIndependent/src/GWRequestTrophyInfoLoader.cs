/*
 * Fills the trophy list shared through GWTrophyMgr with a fixed catalogue of 62 trophies, ids 0
 * through 61, each with a title and a requirement text. Loading goes through the LoadAsync
 * override, which hands off to a private routine that holds the catalogue. That routine does
 * nothing when the list already has entries, so repeated loads add no duplicates. Inst finds this
 * loader among those registered with GWLoaderMgr, and DoRequest starts a load on it and hands back
 * the coroutine so callers can yield on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GWRequestTrophyInfoLoader : GWLoader
{
	/// <summary>
	/// Protected functions
	/// </summary>
	protected override IEnumerator LoadAsync()
	{
		// Yielding on the started coroutine makes this routine finish only after the private
		// routine has returned, so the list is filled by the time the load completes.
		yield return StartCoroutine(LoadAsync_PlatformSpecific());
	}
	private IEnumerator LoadAsync_PlatformSpecific()
	{
		// The list lives on the shared manager instance, so the entries added here are the ones
		// any reader of GWTrophyMgr.Inst.Trophies sees.
		GWTrophyMgr trophyMgr = GWTrophyMgr.Inst;
		// Any existing entry, even one added elsewhere, skips the whole catalogue. The list is
		// treated as all or nothing and is never topped up with missing trophies.
		if (trophyMgr.Trophies.Count > 0)
		{
			yield break;
		}
		
		// Ids run from 0 to 61 in the order they are added, so when the list starts empty each
		// trophy's id equals its index in the list. Inserting or reordering entries breaks that
		// match.
		trophyMgr.Trophies.Add(new GWTrophy(0, "Double Digits", "Reach level 10"));
		trophyMgr.Trophies.Add(new GWTrophy(1, "Silver Platter", "Reach level 25"));
		trophyMgr.Trophies.Add(new GWTrophy(2, "Golden Jubilee", "Reach level 50"));
		trophyMgr.Trophies.Add(new GWTrophy(3, "Centurion", "Reach level 100"));
		trophyMgr.Trophies.Add(new GWTrophy(4, "Robber Baron", "Capture 2 Kingdoms"));
		
		trophyMgr.Trophies.Add(new GWTrophy(5, "Arch Duke", "Capture 5 Kingdoms"));
		trophyMgr.Trophies.Add(new GWTrophy(6, "Prince Regent", "Capture 10 Kingdoms"));
		trophyMgr.Trophies.Add(new GWTrophy(7, "King of Kings", "Capture 15 Kingdoms"));
		trophyMgr.Trophies.Add(new GWTrophy(8, "Rabble Rouser", "Unlock 10 different Troops"));
		trophyMgr.Trophies.Add(new GWTrophy(9, "Raid Leader", "Unlock 25 different Troops"));

		trophyMgr.Trophies.Add(new GWTrophy(10, "General", "Unlock 50 different Troops"));
		trophyMgr.Trophies.Add(new GWTrophy(11, "Student", "Finish the Tutorial"));
		trophyMgr.Trophies.Add(new GWTrophy(12, "Team Player", "Join a Guild"));
		trophyMgr.Trophies.Add(new GWTrophy(13, "Challenger", "Defeat any Challenge and gain 1 star"));
		trophyMgr.Trophies.Add(new GWTrophy(14, "Champion", "Master any Challenge by gaining 5 stars"));

		trophyMgr.Trophies.Add(new GWTrophy(15, "Brawler", "Successfully invade an enemy in PvP"));
		trophyMgr.Trophies.Add(new GWTrophy(16, "Fashionista", "Change your hero's costume"));
		trophyMgr.Trophies.Add(new GWTrophy(17, "Mentor", "Train any troop to level 10"));
		trophyMgr.Trophies.Add(new GWTrophy(18, "Treasure Hunter", "Finish a Treasure Hunt with 2 or more Vaults"));
		trophyMgr.Trophies.Add(new GWTrophy(19, "Mythical Creature", "Ascend a troop to Mythic"));

		trophyMgr.Trophies.Add(new GWTrophy(20, "Power Up", "Have a kingdom power of at least 1 Gold Star"));
		trophyMgr.Trophies.Add(new GWTrophy(21, "The Hero's Journey", "Equip any hero class"));
		trophyMgr.Trophies.Add(new GWTrophy(22, "Professor Campbell Would Be Proud...", "Reach 250 wins for a hero class"));
		trophyMgr.Trophies.Add(new GWTrophy(23, "Champion of PvP", "Reach PvP tier 1 in a single week"));
		trophyMgr.Trophies.Add(new GWTrophy(24, "Obtainer of Rare Antiquities", "Explore any kingdom"));

		trophyMgr.Trophies.Add(new GWTrophy(25, "Counselor", "Train any troop to level 20"));
		trophyMgr.Trophies.Add(new GWTrophy(26, "The Emperor", "Capture 20 kingdoms"));
		trophyMgr.Trophies.Add(new GWTrophy(27, "Team Synergy", "Complete all guild tasks in a single week"));
		trophyMgr.Trophies.Add(new GWTrophy(28, "I'm Not Scared Of The Boogeyman", "Complete all progress events in a single week"));
		trophyMgr.Trophies.Add(new GWTrophy(29, "Hordemaster", "Unlock 100 different Troops"));

		// The requirement text puts the troop name in escaped double quotes, which are stored as
		// literal quote characters in the description.
		trophyMgr.Trophies.Add(new GWTrophy(30,	"Game Breaker", "Unlock the Troop \"Mongo\""));

		trophyMgr.Trophies.Add(new GWTrophy(31, "The Other Side of Dawn", "Complete all of your Guild Wars battles in a single week"));
		trophyMgr.Trophies.Add(new GWTrophy(32, "Sentinel Prime", "Upgrade each of your Guild Wars Sentinels at least once in a single Guild War"));
		trophyMgr.Trophies.Add(new GWTrophy(33, "Olympus Has Fallen", "Defeat a paragon opponent in Guild Wars"));
		trophyMgr.Trophies.Add(new GWTrophy(34, "Gladiator", "Reach PvP tier 10 in a single week"));
		trophyMgr.Trophies.Add(new GWTrophy(35, "Reaver", "Reach PvP tier 5 in a single week"));

		trophyMgr.Trophies.Add(new GWTrophy(36, "Defender", "Have your PvP Defense Team win a battle"));
		trophyMgr.Trophies.Add(new GWTrophy(37, "Soul Legion", "Unlock 200 different Troops"));
		trophyMgr.Trophies.Add(new GWTrophy(38, "Dark Ritual", "Unlock the Troop \"Xathenos\""));
		trophyMgr.Trophies.Add(new GWTrophy(39, "Onwards and Upwards", "Reach level 250"));
		trophyMgr.Trophies.Add(new GWTrophy(40, "Master of Strength", "Reach level 500"));

		trophyMgr.Trophies.Add(new GWTrophy(41, "Siegebreaker", "Defeat 50 Towers in a single Invasion event"));
		trophyMgr.Trophies.Add(new GWTrophy(42, "Godslayer", "Deal 500 Damage to the Boss in a single Raid Boss event"));
		trophyMgr.Trophies.Add(new GWTrophy(43, "Shiny Distraction", "Win a Vault Battle"));
		trophyMgr.Trophies.Add(new GWTrophy(44, "A Friend in Need", "Finish a Pet Rescue Event"));
		trophyMgr.Trophies.Add(new GWTrophy(45, "A Friend Indeed", "Feed a Pet to Level 20"));

		trophyMgr.Trophies.Add(new GWTrophy(46, "I Have the Power", "Reach Kingdom Power Level 5"));
		trophyMgr.Trophies.Add(new GWTrophy(47, "Now This is a Knife", "Use a Weapon's Spell with an Affix"));
		trophyMgr.Trophies.Add(new GWTrophy(48, "We are the Champions", "Get to Champion Level 50 in a Single Class"));


		// The numbering has no gaps across the grouped blocks; the blank lines between groups only
		// separate them visually.
		trophyMgr.Trophies.Add(new GWTrophy(49, "A Whole New (Under)World", "Unlock a Faction"));
		trophyMgr.Trophies.Add(new GWTrophy(50, "Die Another Day", "Complete a Delve with No Casualties"));
		trophyMgr.Trophies.Add(new GWTrophy(51, "Kind of a Big Deal", "Reach 1,000 Total Underworld Renown"));
		trophyMgr.Trophies.Add(new GWTrophy(52, "Scrooge McMoa", "Raise an Underworld Treasure Hoard to Level 50"));
		trophyMgr.Trophies.Add(new GWTrophy(53, "Exalted", "Reach the Highest Renown Possible in a Single Faction"));

		trophyMgr.Trophies.Add(new GWTrophy(54, "IDDQD", "Defeat 6 Dooms in a single Tower of Doom event"));
		trophyMgr.Trophies.Add(new GWTrophy(55, "Millennial", "Reach Level 1000"));
		trophyMgr.Trophies.Add(new GWTrophy(56, "Colonel Muster'd", "Unlock 300 Troops"));
		trophyMgr.Trophies.Add(new GWTrophy(57, "The Land Down Under", "Unlock 5 Factions"));
		trophyMgr.Trophies.Add(new GWTrophy(58, "People Know Me", "Gain 5,000 Total Underworld Renown"));

		trophyMgr.Trophies.Add(new GWTrophy(59, "It's Been an Honor", "Give Honor for the first time"));	
		trophyMgr.Trophies.Add(new GWTrophy(60, "Real Housewives of Krystara", "Get a total of 100 Social Items (Emoji Packs, Portraits, or Titles)"));
		// After this entry a list that started empty holds 62 trophies.
		trophyMgr.Trophies.Add(new GWTrophy(61, "The Real MVP", "Receive the highest level MVP award"));
	}

	/// <summary>
	/// Looks the loader up by type on every access instead of caching it. Find returns null when no
	/// registered loader matches, and the cast then yields null.
	/// </summary>
	public static GWRequestTrophyInfoLoader Inst { get { return (GWRequestTrophyInfoLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWRequestTrophyInfoLoader); } }

	/// <summary>
	/// Returns whatever Load gives back, a Coroutine the caller can yield on until the catalogue is
	/// filled.
	/// </summary>
	public static Coroutine DoRequest() { return Inst.Load(); }
}

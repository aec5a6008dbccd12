/*
 * Builds the General tab of the debug menu, where each row of buttons, checkboxes, numbers, lists
 * or grouped entries fires a cheat. Most cheats send a named request through
 * GWSubmitCheatLoader.DoRequest. Several of them also write the new value into
 * GWGameState.Inst.UserData straight away, so the status panel shows it before any reply. Init
 * creates all entries once, reading world, feature and arena state as it is at that moment.
 * Activate refreshes the list. Update rebuilds the status text every frame from the current user
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebugTabMenuGeneralTab : DebugTabMenuTab
{
	/// <summary>
	/// Label that receives the status summary each frame; when it is unset, DrawStatus skips the
	/// update.
	/// </summary>
	public UILabel StatusText;

	/// <summary>
	/// AwardChestKeys sends the selected position in this list as the key type, so the order
	/// matters. The first six names follow the KeyTypes[0..5] order shown in the status text. The
	/// last entry is not a key: selecting it sends its index (6) and then asks for a restart.
	/// </summary>
	private List<string> KeyTypes = new List<string>() { "Gold", "Glory", "Gem", "Event", "VIP", "Guild", "[RESET NEW KEYS]" };
	/// <summary>
	/// The selected position (0 to 5) is sent as the ingot type in the awardingots request.
	/// </summary>
	private List<string> IngotTypes = new List<string>() { "Common", "Rare", "Ultra-Rare", "Epic", "Legendary", "Mythic" };
	/// <summary>
	/// The selected position is sent to awardforgescrolls, so "All" is index 6 and the six scroll
	/// names are 0 to 5.
	/// </summary>
	private List<string> ForgeScrollTypes = new List<string>()
	{
		"Ice Forge Scroll",
		"Nature Forge Scroll",
		"Flame Forge Scroll",
		"Light Forge Scroll",
		"Dark Forge Scroll",
		"Stone Forge Scroll",
		"All",
	};

	/// <summary>
	/// Holds every kingdom's reference name in WorldData.Kingdoms order. OpenOfferFromKingdom
	/// indexes into it with the selection from the flash-offer list, so both must stay built from
	/// this same list.
	/// </summary>
	private List<string> KingdomAndFactionNames = new List<string>();

	#region Init

	public override void Init(GWMenuElement parent)
	{
		// The base tab is set up before any cheat entries are created for it.
		base.Init(parent);
		InitializeCheatEntries();
	}

	public override void Activate()
	{
		// The list is refreshed before a controller selection is made, so the first element exists
		// when it is chosen.
		base.Activate();
		RefreshCheatsList();
		SelectFirstElementForController();
	}

	#endregion

	/// <summary>
	/// Unity calls this every frame, so the status text is rebuilt from scratch on every frame
	/// while the tab exists.
	/// </summary>
	public void Update()
	{
		DrawStatus();
	}


	/// <summary>
	/// Wraps a fixed string in a CheatEntry.GetTextFunc delegate that always returns that same
	/// text.
	/// </summary>
	private CheatEntry.GetTextFunc GetTextFunc( string text )
	{
		return () => text;
	}


	private void InitializeCheatEntries()
	{
		CreateCheatEntryButton( "Show Console Log", ShowConsoleLog, "Shows the Console Log in game" );
		// The checkbox's starting state is read from the same PlayerPrefs key that
		// ToggleLoadConsoleLogAtStart writes, treating 1 as on and anything else as off.
		CreateCheatEntryCheckbox( "Enable Console Log On Load", PlayerPrefs.GetInt( "Enable_LogReporter", 0 ) == 1, ToggleLoadConsoleLogAtStart );

		CreateCheatEntryButton( "Start SaltyBet Battle", StartSaltyBetBattle, "AI vs AI for glory and great viewership!" );

		// Number entries start at 0. SetLevel treats 0 or less as "no change", and the Add*
		// handlers add the entered amount, which may be negative, to the current value.
		CreateCheatEntryNumber( "Set Level", 0, SetLevel );
		CreateCheatEntryNumber( "Add XP", 0, AddXP );
		CreateCheatEntryNumber( "Add Gold", 0, AddGold );
		CreateCheatEntryNumber( "Add Gems", 0, AddGems );
		CreateCheatEntryNumber( "Add Souls", 0, AddSouls );
		CreateCheatEntryNumber( "Add Glory", 0, AddGlory );
		CreateCheatEntryNumber( "Add Treasure Maps", 0, AddTreasureMaps );
		CreateCheatEntryNumber( "Add Chaos Shards", 0, AddChaosShards );
		CreateCheatEntryNumber( "Add Trophies", 0, AddTrophies );
		CreateCheatEntryNumber( "Add Guild Seals", 0, AddGuildSeals );
		CreateCheatEntryNumber( "Add Event Points", 0, AddEventPoints );
		CreateCheatEntryNumber( "Add Vault Keys", 0, AddVaultKeys );
		CreateCheatEntryNumber( "Add Delve Attempts", 0, AddDelveAttempts );
		CreateCheatEntryButton( "Gain Traitstones", GainTraitstones );
		CreateCheatEntryButton( "Gain Pet Food", GainPetFood );
		CreateCheatEntryButton( "Gain Gifts", GainGifts );

		CreateCheatEntryNumber( "Set Guild Level", 1, SetGuildLevel );

		CreateCheatEntryNumber("Give Honors", 1, GiveHonors);
		CreateCheatEntryNumber("Set Honor Rank", 1, SetHonorRank, "2 is the default honor rank. 14 is the Highest.");
		CreateCheatEntryButton("Dishonor Self", DishonorSelf);
		CreateCheatEntryButton("Refill Honor To Award", FillHonorToAward);

		// Each group is built with the handler that receives its entries. The handlers read them
		// by position: index 0 is the list and index 1 is the number. Because of that, AddEntry
		// must be called in this order for every group.
		var chestKeyGroup = new CheatEntryGroup( AwardChestKeys );
		chestKeyGroup.AddEntry( CreateCheatEntryList( "Key Type", KeyTypes ) );
		chestKeyGroup.AddEntry( CreateCheatEntryNumber( "Key Quantity", 1 ) );

		var awardOrbGroup = new CheatEntryGroup( AwardOrbs );
		List<string> awardOrbOptions = new List<string>();

		// Lists the first 11 OrbType values by name. The selected position is sent as-is in
		// awardorb, so option i corresponds to (OrbType)i.
		for (int i = 0; i < 11; i++)
		{
			awardOrbOptions.Add( (( OrbType ) i).ToString() );
		}
		awardOrbGroup.AddEntry( CreateCheatEntryList( "Orb Type", awardOrbOptions ) );
		awardOrbGroup.AddEntry( CreateCheatEntryNumber( "Orb Quantity", 1 ) );

		var awardIngotGroup = new CheatEntryGroup( AwardIngots );
		awardIngotGroup.AddEntry( CreateCheatEntryList( "Ingot Type", IngotTypes ) );
		awardIngotGroup.AddEntry( CreateCheatEntryNumber( "Ingot Quantity", 1 ) );

		var awardForgeScrollGroup = new CheatEntryGroup(AwardForgeScrolls);
		awardForgeScrollGroup.AddEntry( CreateCheatEntryList( "Forge Scroll Type", ForgeScrollTypes ) );
		awardForgeScrollGroup.AddEntry( CreateCheatEntryNumber( "Quantity", 1 ) );

		List<string> kingdomNames = new List<string>();
		List<string> delverNames = new List<string>();

		// Cleared first so a second Init does not append duplicate names and shift the indices
		// used by OpenOfferFromKingdom.
		KingdomAndFactionNames.Clear();

		foreach ( KingdomData kd in GWGameState.Inst.WorldData.Kingdoms )
		{
			// Kingdoms with MapIndex 1 go to the delve-faction lists and all others to the
			// power-level list. Every kingdom, in either case, is also added to
			// KingdomAndFactionNames.
			switch ( kd.MapIndex )
			{
				case 1:
					delverNames.Add( kd.ReferenceName );
					break;
				default:
					kingdomNames.Add( kd.ReferenceName );
					break;
			}

			KingdomAndFactionNames.Add( kd.ReferenceName );
		}

		var kingdomPower = new CheatEntryGroup( SetKingdomPowerLevel );
		kingdomPower.AddEntry( CreateCheatEntryList( "Kingdom", kingdomNames ) );
		kingdomPower.AddEntry( CreateCheatEntryNumber( "Power level", 1, desc: "Max kingdom power level is " + GWGameState.Inst.Features.NumKingdomPowerLevels ) );

		// The delve-level and hoard groups are only created when at least one kingdom has MapIndex
		// 1, so the tab has no delve or hoard rows otherwise.
		if ( delverNames.Count > 0 )
		{
			var delveRank = new CheatEntryGroup( SetHighestDelveLevel );
			delveRank.AddEntry( CreateCheatEntryList( "Delve Faction", delverNames ) );
			delveRank.AddEntry( CreateCheatEntryNumber( "Set highest delve level", 0, desc: "Max delve level is " + GWGameState.Inst.Features.DelveMaxLevel ) );

			var hoardLevel = new CheatEntryGroup( SetHoardLevel );
			hoardLevel.AddEntry( CreateCheatEntryList( "Hoard Level Faction", delverNames ) );
			hoardLevel.AddEntry( CreateCheatEntryNumber( "Set Treasure Hoard Level", 0, desc: "Max hoard level is " + GWGameState.Inst.EconomyModel.TreasureHoardMaxLevel ) );

			var hoardQuality = new CheatEntryGroup( SetHoardQuality );
			hoardQuality.AddEntry( CreateCheatEntryList( "Hoard Quality Faction", delverNames ) );
			hoardQuality.AddEntry( CreateCheatEntryNumber( "Set Treasure Hoard Quality", 0, desc: "Max hoard quality is " + GWGameState.Inst.EconomyModel.TreasureHoardMaxQuality ) );
		}

		// The arena group exists only if an arena run is in progress at Init. Its numbers start at
		// the run's current wins and losses, read once here and not refreshed afterwards.
		if ( GWGameState.Inst.UserData.IsArenaInProgress() )
		{
			int arenaWins = GWGameState.Inst.UserData.ProgressArena.Wins;
			int arenaLosses = GWGameState.Inst.UserData.ProgressArena.Losses;

			var arenaWinsGroup = new CheatEntryGroup( AddArenaWinsQuantity );
			arenaWinsGroup.AddEntry( CreateCheatEntryNumber( "Arena Wins", arenaWins, null, null ) );
			arenaWinsGroup.AddEntry( CreateCheatEntryNumber( "Arena Losses", arenaLosses, null, null ) );
		}

		var honorReportGroup = new CheatEntryGroup(CreateReports);
		List<string> reportTypes = new List<string>();
		// Display names are localized, but CreateReports sends the selected position. That
		// position indexes Features.ReportOptions, not a report type value.
		for(int i=0; i < GWGameState.Inst.Features.ReportOptions.Length; i++)
		{
			reportTypes.Add(LocalizationMgr.GetText(ReportDialog.ReportTypeToString(GWGameState.Inst.Features.ReportOptions[i].Type)));
		}
		honorReportGroup.AddEntry(CreateCheatEntryList("Report Type", reportTypes));
		honorReportGroup.AddEntry(CreateCheatEntryNumber("Num Reports", 1, null, null));

		CreateCheatEntryButton( "Dump Troop & Trait Information", DumpTroopInformation );

		CreateCheatEntryButton( "Reset Popup Tutorials", ResetTutorials );
		CreateCheatEntryButton( "Finish Popup Tutorials", FinishTutorials );
		CreateCheatEntryButton( "Test Sending Alerts", SendTestAlert );
		CreateCheatEntryButton( "Reset Quests", ResetQuests );
		CreateCheatEntryButton( "Download All Assets", DownloadAllAssets );
		CreateCheatEntryButton( "Test Web View", TestWebView );
		CreateCheatEntryButton( "Test Content Callout", TestContentCallout );
		CreateCheatEntryButton( "Test Screenshot Share", TestScreenshotShare );
		CreateCheatEntryList("Open Flash Offer From Kingdom", KingdomAndFactionNames, OpenOfferFromKingdom);
		CreateCheatEntryButton("Test Survey Popup", TriggerDummySurvey );
		// Declared before the lambda so the lambda can capture it. By the time the button is
		// clicked the assignment has completed, so testButton refers to this entry.
		CheatEntry testButton = null;
		testButton = CreateCheatEntryButton( "Start Test", () =>
		{
			var t = ":poop: This is a Text for Emojis " +
					":sunglasses: Test " +
					":lol: Does this work properly and is really efficient? " +
					"I guess this test will let " +
					":yellowmana: us Find Out!";
			var emo = true;
			// Picks the emoji text or the symbol text with roughly equal odds. The emo flag
			// records which one was picked for the label setting and the log.
			if ( UnityEngine.Random.value > 0.5f )
			{
				t = "<A> This is a Text Test for Symbols " +
				"<R1> Does this work properly and is really efficient? " +
				"I guess this test will let " +
				"<B> us Find Out!";
				emo = false;
			}

			// The int overload of Random.Range excludes its upper bound, so amount is 1 to 9. Each
			// pass doubles the text, so 9 passes give 2^9 = 512 copies.
			var amount = UnityEngine.Random.Range( 1, 10 );
			for (int i = 0; i < amount; i++){
				t = t + t;
			}

			testButton.HelpLabel.useEmojis = emo;
	
			System.Diagnostics.Stopwatch clock = null;
			clock = new System.Diagnostics.Stopwatch();
			clock.Reset();	
			// Only the assignment to the label's text is timed, not the string building above it.
			clock.Start();
			testButton.HelpLabel.text = t;
			clock.Stop();
			Debug.Log("Test took '"+clock.ElapsedMilliseconds+"ms' for '"+ amount+"' repeats of the '"+ ( emo ? "Emoji" : "Symbol")+"' text!");
		}, "Click this button to start the symbol test!" );
	}

	private void DrawStatus()
	{
		// UILabel is a Unity object, so this check also fails when the label has been destroyed.
		if ( StatusText )
		{
			StatusText.text = GetStatusText();
		}
	}

	private string GetStatusText()
	{
		// Returns an empty status before user data exists, so none of the property reads below run
		// on a null object.
		if ( GWGameState.Inst.UserData == null )
		{
			return string.Empty;
		}

		string str = string.Empty;

		// A missing WeeklyTokens counts as 0. The "Glory" line shows this token amount, while the
		// "XP" line shows UserData.Glory, which is what AddXP changes.
		int weeklyTokens = GWGameState.Inst.UserData.WeeklyTokens != null ? GWGameState.Inst.UserData.WeeklyTokens.Amount : 0;

		str += string.Format( "Level\t\t= {0}\n", GWGameState.Inst.UserData.Level );
		str += string.Format( "XP\t\t= {0} / {1}\n", GWGameState.Inst.UserData.Glory, GWGameState.Inst.UserData.GloryTargetNext );
		str += string.Format( "Gold\t\t= {0}\n", GWGameState.Inst.UserData.Gold );
		str += string.Format( "Gems\t\t= {0}\n", GWGameState.Inst.UserData.Gems );
		str += string.Format( "Souls\t\t= {0}\n", GWGameState.Inst.UserData.Souls );
		str += string.Format( "Glory\t\t= {0}\n", weeklyTokens );
		str += string.Format( "TreasureMaps\t= {0}\n", GWGameState.Inst.UserData.TreasureMaps );
		str += string.Format( "Event Points\t= {0}\n", GWGameState.Inst.UserData.EventPoints );
		str += string.Format( "Guild Trophies\t= {0}\n", GWGameState.Inst.UserData.GuildTrophiesTotal );
		str += string.Format( "Vault Keys\t= {0}\n", GWGameState.Inst.UserData.VaultKeys );

		// Breaks the absolute offset in seconds into days, hours, minutes and seconds, and adds
		// the sign back separately. For example, -90061 becomes 90061: 1 second, then 1501 minutes
		// with 1 left over, then 25 hours with 1 left over, then 1 day. It is shown as "- 1d 1h 1m
		// 1s".
		int timeOffset = Mathf.Abs( GWGameState.Inst.UserData.UnixDateOffset );
		int seconds = timeOffset % 60;
		timeOffset = ( timeOffset - seconds ) / 60;
		int minutes = timeOffset % 60;
		timeOffset = ( timeOffset - minutes ) / 60;
		int hours = timeOffset % 24;
		timeOffset = ( timeOffset - hours ) / 24;
		int days = timeOffset;

		str += string.Format( "Server time offset:\t {0} {1}d {2}h {3}m {4}s\n", ( GWGameState.Inst.UserData.UnixDateOffset < 0 ? "-" : string.Empty ), days, hours, minutes, seconds );
		str += string.Format( "Server time:\t = {0}\n", GWGameState.Inst.ServerTime );

		str += "Keys:\n";
		// KeyTypes is read at indices 0 to 5, in the same order as the KeyTypes name list used by
		// the key award group.
		str += string.Format( "\tGold\t= {0}\n", GWGameState.Inst.UserData.KeyTypes[0] );
		str += string.Format( "\tGlory\t= {0}\n", GWGameState.Inst.UserData.KeyTypes[1] );
		str += string.Format( "\tGem\t= {0}\n", GWGameState.Inst.UserData.KeyTypes[2] );
		str += string.Format( "\tEvent\t= {0}\n", GWGameState.Inst.UserData.KeyTypes[3] );
		str += string.Format( "\tVIP\t= {0}\n", GWGameState.Inst.UserData.KeyTypes[4] );
		str += string.Format( "\tGuild\t= {0}\n", GWGameState.Inst.UserData.KeyTypes[5] );

		str += "\n--------------------------------\n";

		str += "\n" + GetActiveLoadersStrings();

		return str;
	}

	private void SetLevel( int level )
	{
		// Zero or negative input falls back to the current level. That makes the comparison below
		// equal, so no request is sent. The default entry value of 0 therefore does nothing.
		if ( level <= 0 )
		{
			level = GWGameState.Inst.UserData.Level;
		}
		if ( GWGameState.Inst.UserData.Level != level )
		{
			GWSubmitCheatLoader.DoRequest( "setlevel", level, 0, string.Empty );
		}
	}

	private void SetGuildLevel(int level)
	{
		// Sends the entered level with no check against the current guild level.
		GWSubmitCheatLoader.DoRequest( "setguildlevel", level, 0, string.Empty );
	}

	private void AddGold( int amount )
	{
		// The new total is clamped at 0 and sent as an absolute value. For example, Gold 100 with
		// amount -250 gives max(0, -150) = 0, so "gold_0" is sent. The local value is set first,
		// so the status line changes on the next frame. The same pattern applies to the other
		// resource handlers.
		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.Gold + amount ) );
		string cheatString = string.Format( "gold_{0}", newAmount );
		GWGameState.Inst.UserData.Gold = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}
	private void AddXP( int amount )
	{
		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.Glory + amount ) );
		string cheatString = string.Format( "glory_{0}", newAmount );
		GWGameState.Inst.UserData.Glory = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	private void AddGems( int amount )
	{
		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.Gems + amount ) );
		string cheatString = string.Format( "gems_{0}", newAmount );
		GWGameState.Inst.UserData.Gems = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	public void AddSouls( int amount )
	{
		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.Souls + amount ) );
		string cheatString = string.Format( "souls_{0}", newAmount );
		GWGameState.Inst.UserData.Souls = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	public void AddVaultKeys( int amount )
	{
		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.VaultKeys + amount ) );
		string cheatString = string.Format( "VaultKeys_{0}", newAmount );
		GWGameState.Inst.UserData.VaultKeys = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	public void AddGlory( int amount )
	{
		// Creates the token holder if it is missing, so the Amount read and write below always
		// have an object.
		if ( GWGameState.Inst.UserData.WeeklyTokens == null )
		{
			GWGameState.Inst.UserData.WeeklyTokens = new GWWeeklyTokens();
		}

		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.WeeklyTokens.Amount + amount ) );
		string cheatString = string.Format( "setglory_{0}", newAmount );
		GWGameState.Inst.UserData.WeeklyTokens.Amount = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	private void AddChaosShards( int amount )
	{
		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.ChaosShards + amount ) );
		string cheatString = string.Format( "ChaosShards_{0}", newAmount );
		GWGameState.Inst.UserData.ChaosShards = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	public void AddTrophies( int amount )
	{
		// Unlike the clamped handlers, the local total here is not limited at 0, and the request
		// carries the amount entered rather than the new total.
		int newAmount = GWGameState.Inst.UserData.GuildTrophiesTotal + amount;
		string cheatString = string.Format( "addtrophies_{0}", amount );
		GWGameState.Inst.UserData.GuildTrophiesTotal = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	public void AddTreasureMaps( int amount )
	{
		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.TreasureMaps + amount ) );
		string cheatString = string.Format( "TreasureMaps_{0}", newAmount );
		GWGameState.Inst.UserData.TreasureMaps = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	public void AddEventPoints( int amount )
	{
		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.EventPoints + amount ) );
		string cheatString = string.Format( "EventPoints_{0}", newAmount );
		GWGameState.Inst.UserData.EventPoints = newAmount;
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	public void AddGuildSeals( int amount )
	{
		// Only the entered amount is sent. No local value is changed, so the status panel does not
		// show seals.
		string cheatString = string.Format( "addguildseals_{0}", amount );
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	public void GainTraitstones()
	{
		GWSubmitCheatLoader.DoRequest("awardtraitstones");
	}

	public void GainPetFood()
	{
		GWSubmitCheatLoader.DoRequest("awardpetfood");
	}

	public void GainGifts()
	{
		GWSubmitCheatLoader.DoRequest("awardgifts");
	}

	private void AddDelveAttempts( int amount )
	{
		// The clamped total is sent, but UserData.DelveAttempts is not written here.
		int newAmount = Mathf.Max( 0, ( GWGameState.Inst.UserData.DelveAttempts + amount ) );
		string cheatString = string.Format( "delveattempts_{0}", newAmount );
		GWSubmitCheatLoader.DoRequest( cheatString );
	}

	private void ShowConsoleLog()
	{
		HelperFunctions.ToggleReporterVisibility();
	}

	private void ToggleLoadConsoleLogAtStart( bool isSet )
	{
		// Stores 1 or 0 under the same key that the checkbox reads its starting state from at
		// Init.
		PlayerPrefs.SetInt( "Enable_LogReporter", ( isSet ? 1 : 0 ) );
	}

	private void AwardChestKeys( List<CheatEntry> cheatEntries )
	{
		// The 'as' casts rely on the group's entry order from InitializeCheatEntries: list first,
		// then number.
		CheatEntryList listEntry = cheatEntries[ 0 ] as CheatEntryList;
		CheatEntryNumber numberEntry = cheatEntries[ 1 ] as CheatEntryNumber;

		int listSelection = listEntry.SelectionIndex;
		int keyQuantity = numberEntry.Number;

		GWSubmitCheatLoader.DoRequest( "awardkeys", listSelection, keyQuantity, string.Empty );
		// The last list entry is the reset option, index 6. The request is still sent with that
		// index, and then the user is told to restart and the active debug menu is popped.
		if ( listSelection == KeyTypes.Count - 1 )
		{
			MessageDialog.ShowMessage( "Notice", "The game needs to be restarted for the 'Resetting New Keys' to be active.");
			GWMenuSuperSystem.Inst.DebugMenuSystem.PopActiveMenu( true );
		}
	}

	public void AddArenaWinsQuantity( List<CheatEntry> cheatEntries )
	{
		CheatEntryNumber winsNumberEntry = cheatEntries[ 0 ] as CheatEntryNumber;
		CheatEntryNumber lossesNumberEntry = cheatEntries[ 1 ] as CheatEntryNumber;

		// Checked again at click time, because the arena run may have ended since Init created
		// this group.
		if ( GWGameState.Inst.UserData.IsArenaInProgress() )
		{
			GWSubmitCheatLoader.DoRequest( "modifyArena", winsNumberEntry.Number, lossesNumberEntry.Number );
		}
	}

	public void DumpTroopInformation()
	{
		GWGameState.Inst.DumpTroopInformation();
	}

	public void ResetTutorials()
	{
		GWGameState.Inst.UserData.ClearTutorialProgress();
	}

	public void FinishTutorials()
	{
		GWGameState.Inst.UserData.MarkAllTutorialsComplete();
	}

	public void TestLocalNotification()
	{
	}

	private void AwardOrbs( List<CheatEntry> cheatEntries )
	{
		CheatEntryList listEntry = cheatEntries[ 0 ] as CheatEntryList;
		CheatEntryNumber numberEntry = cheatEntries[ 1 ] as CheatEntryNumber;

		int listSelection = listEntry.SelectionIndex;
		int qty = numberEntry.Number;

		// The orb type is sent as the list position, which matches (OrbType)i from the
		// option-building loop.
		GWSubmitCheatLoader.DoRequest( "awardorb", listSelection, qty );
	}

	private void AwardIngots( List<CheatEntry> cheatEntries )
	{
		CheatEntryList listEntry = cheatEntries[ 0 ] as CheatEntryList;
		CheatEntryNumber numberEntry = cheatEntries[ 1 ] as CheatEntryNumber;

		int listSelection = listEntry.SelectionIndex;
		int qty = numberEntry.Number;

		GWSubmitCheatLoader.DoRequest("awardingots", listSelection, qty );
	}
	private void AwardForgeScrolls(List<CheatEntry> cheatEntries)
	{
		CheatEntryList listEntry = cheatEntries[0] as CheatEntryList;
		CheatEntryNumber numberEntry = cheatEntries[1] as CheatEntryNumber;

		int listSelection = listEntry.SelectionIndex;
		int qty = numberEntry.Number;

		GWSubmitCheatLoader.DoRequest("awardforgescrolls", listSelection, qty);
	}

	private void SetKingdomPowerLevel( List<CheatEntry> cheatEntries )
	{
		CheatEntryList listEntry = cheatEntries[ 0 ] as CheatEntryList;
		CheatEntryNumber numberEntry = cheatEntries[ 1 ] as CheatEntryNumber;

		// 3000 is the id sent when no kingdom's reference name matches the selected option.
		int kingdomId = 3000;

		// The loop has no break, so if several kingdoms shared a name the last match would win.
		// The same lookup is repeated in the delve and hoard handlers.
		foreach ( var kingdom in KingdomDataMgr.Inst.KingdomData )
		{
			if ( kingdom.ReferenceName == listEntry.Options[ listEntry.SelectionIndex ] )
			{
				kingdomId = kingdom.Id;
			}
		}

		int powerLevel = numberEntry.Number;

		GWSubmitCheatLoader.DoRequest( "setkingdompower", kingdomId, powerLevel );
	}

	private void SetHighestDelveLevel( List<CheatEntry> cheatEntries )
	{
		CheatEntryList listEntry = cheatEntries[ 0 ] as CheatEntryList;
		CheatEntryNumber numberEntry = cheatEntries[ 1 ] as CheatEntryNumber;

		int kingdomId = 3000;

		foreach ( var kingdom in KingdomDataMgr.Inst.KingdomData )
		{
			if ( kingdom.ReferenceName == listEntry.Options[ listEntry.SelectionIndex ] )
			{
				kingdomId = kingdom.Id;
			}
		}
		int delveLevel = numberEntry.Number;

		GWSubmitCheatLoader.DoRequest( "sethighestdelvelevel", kingdomId, delveLevel );
	}

	private void SetHoardLevel( List<CheatEntry> cheatEntries )
	{
		CheatEntryList listEntry = cheatEntries[ 0 ] as CheatEntryList;
		CheatEntryNumber numberEntry = cheatEntries[ 1 ] as CheatEntryNumber;

		int kingdomId = 3000;

		foreach ( var kingdom in KingdomDataMgr.Inst.KingdomData )
		{
			if ( kingdom.ReferenceName == listEntry.Options[ listEntry.SelectionIndex ] )
			{
				kingdomId = kingdom.Id;
			}
		}
		int hoardLevel = numberEntry.Number;

		GWSubmitCheatLoader.DoRequest( "sethoardlevel", kingdomId, hoardLevel );
	}

	private void SetHoardQuality( List<CheatEntry> cheatEntries )
	{
		CheatEntryList listEntry = cheatEntries[ 0 ] as CheatEntryList;
		CheatEntryNumber numberEntry = cheatEntries[ 1 ] as CheatEntryNumber;

		int kingdomId = 3000;

		foreach ( var kingdom in KingdomDataMgr.Inst.KingdomData )
		{
			if ( kingdom.ReferenceName == listEntry.Options[ listEntry.SelectionIndex ] )
			{
				kingdomId = kingdom.Id;
			}
		}
		int hoardQuality = numberEntry.Number;

		GWSubmitCheatLoader.DoRequest( "sethoardquality", kingdomId, hoardQuality );
	}

	private void GiveHonors(int numHonorReports)
	{
		// The entered number is sent unchanged as the single request argument.
		GWSubmitCheatLoader.DoRequest("giverandomhonors", numHonorReports);
	}

	private void SetHonorRank(int honorRank)
	{
		// The description at creation says 2 is the default rank and 14 the highest; the value is
		// sent unchanged.
		GWSubmitCheatLoader.DoRequest("sethonorrank", honorRank);
	}

	private void CreateReports(List<CheatEntry> cheatEntries)
	{
		CheatEntryList listEntry = cheatEntries[0] as CheatEntryList;
		CheatEntryNumber numberEntry = cheatEntries[1] as CheatEntryNumber;

		int reportTypeIndex = listEntry.SelectionIndex;
		int numReports = numberEntry.Number;

		// The report type goes out as the position in Features.ReportOptions, the same order the
		// option list was built in.
		GWSubmitCheatLoader.DoRequest("makedummyreports", reportTypeIndex, numReports);
	}

	private void DishonorSelf()
	{
		GWSubmitCheatLoader.DoRequest("dishonorself");
	}

	private void FillHonorToAward()
	{
		// Always sends a fixed amount of 5, with no input from the menu.
		var cheatString = string.Format("HonorToAward_{0}", 5);
		GWSubmitCheatLoader.DoRequest(cheatString);
	}

	private void StartSaltyBetBattle()
	{
		// The debug menu is closed before the battle is launched. The other test actions below
		// that leave the menu follow the same order.
		Menu.CloseMenu();
		GWMenuSuperSystem.Inst.LaunchSaltyBetBattle();
	}

	private void ResetQuests()
	{
		GWSubmitCheatLoader.DoRequest("resetquests");
	}

	public void DownloadAllAssets()
	{
		Menu.CloseMenu();
		GWAssetManager.Inst.InitAllAssets(false);
	}

	public void TestWebView()
	{
		Menu.CloseMenu();
		GWMenuSuperSystem.Inst.LaunchWebViewMenu("https://help.example/hc/en-us");
	}

	public void TestContentCallout()
	{
		Menu.CloseMenu();
		GWGameState.Inst.CheckForContentCallout( true );
	}

	public void TestScreenshotShare()
	{
		Menu.CloseMenu();
		PlatformIndependent.UtilityManager.Inst.TakeAndShareScreenshot( ( result => { Debug.Log("TakeAndShareScreenshot Test complete with result - " + result); }), "Test Title", "Test Body", "Test Subject");
	}

	private void OpenOfferFromKingdom( int index )
	{
		// The index comes from the flash-offer list, which was built from KingdomAndFactionNames.
		// The name is then looked up again in KingdomDataMgr, and the method returns quietly if no
		// kingdom has that name.
		string kingdomName = KingdomAndFactionNames[ index ];

		KingdomData kd = null;
		foreach ( var k in KingdomDataMgr.Inst.KingdomData )
		{
			if ( k.ReferenceName == kingdomName )
			{
				kd = k;
			}
		}
		if ( kd == null )
		{
			return;
		}
		var troops = kd.ReleasedTroopIds;
		// Picks a random released troop. The int Range excludes its top value, so every index from
		// 0 to Length - 1 can be chosen.
		var troopId = troops[ UnityEngine.Random.Range( 0, troops.Length ) ];
		// Random.Range(1, 4) yields 1 to 3, so an offer under the same name can repeat and replace
		// an earlier one.
		var offerName = "Generic Purchase " + UnityEngine.Random.Range( 1, 4 );
		// StartTime is the current server time divided by 1000. EndTime adds a random 60 to 86399
		// to it, since the int Range excludes 86400. The offer allows one display and one
		// purchase.
		GWOfferData offer = new GWOfferData {
			StartTime = GWGameState.Inst.CurrentServerTime / 1000,
			EndTime = ( GWGameState.Inst.CurrentServerTime / 1000 ) + UnityEngine.Random.Range(60, 86400),
			ReferenceName = offerName,
			TroopId = troopId,
			DisplaysRemaining = 1,
			Type = GWOfferData.OfferType.FlashOffer,
			RemainingPurchases = 1,
			BundleData = new GWShopBundle[]
			{
				new GWShopBundle(300, 0, 0)
			}
		};

		// Creates the dictionary if needed and then stores the offer under its name, overwriting
		// any earlier offer with the same name.
		if ( GWGameState.Inst.UserData.RunningOffers == null ) GWGameState.Inst.UserData.RunningOffers = new Dictionary<string, GWOfferData>();
		if ( !GWGameState.Inst.UserData.RunningOffers.ContainsKey( offerName ) ) GWGameState.Inst.UserData.RunningOffers.Add( offerName, null );
		GWGameState.Inst.UserData.RunningOffers[ offerName ] = offer;

		Menu.CloseMenu();
		GWMenuSuperSystem.Inst.LaunchPopupOfferMenu( offer.OfferShopData, "PURCHASE", false );
	}

	public void SendTestAlert()
	{
		// The alerts menu is launched first and the debug menu closed afterwards, the reverse of
		// the other actions here.
		GWMenuSuperSystem.Inst.LaunchDebugAlertsMenu();

		Menu.CloseMenu();
	}

	private void TriggerDummySurvey()
	{
		// Runs as a coroutine on this component so the request can be awaited before the menu
		// changes.
		StartCoroutine(TriggerDummySurveyAsync());
	}

	private IEnumerator TriggerDummySurveyAsync()
	{
		// Waits behind a loading screen until the survey request finishes. Only after that is the
		// debug menu closed and the survey menu opened.
		yield return Menu.DoWithLoadingScreen(GWSubmitCheatLoader.DoRequest("triggerdummysurvey"));
		Menu.CloseMenu();
		GWMenuSuperSystem.Inst.LaunchSurveyMenu();
	}
}

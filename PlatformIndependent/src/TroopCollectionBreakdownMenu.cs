/*
 * Builds a menu of five animated arc progress bars: owned troops, unique weapons, team slots,
 * banners and pets, each against its total. Init gathers the counts from user and game data, and
 * CreateNewProgressArc adds a copy of the prefab for each one. Each bar gets a "current/total"
 * label, a colour and a fill animation, and the later bars animate longer so the fills finish one
 * after another.
 */
using UnityEngine;

public class TroopCollectionBreakdownMenu : GWMenu
{
	public GameObject TroopsParent;
	public GameObject WeaponsParent;
	public GameObject TeamSlotsParent;
	public GameObject BannersParent;
	public GameObject PetsParent;
	public GWArcProgressBar ArcProgressBarPrefab;

	public iTween.EaseType FillAnimationEaseType = iTween.EaseType.easeOutCubic;
	public float FillAnimationDuration = 0.5f;
	public float AddAnimationTimes = 0.15f;

	public Color TroopsProgressBarColor = Color.white;
	public Color WeaponsProgressBarColor = Color.white;
	public Color TeamSlotsProgressBarColor = Color.white;
	public Color BannersProgressBarColor = Color.white;
	public Color PetsProgressBarColor = Color.white;

	private const string FORMAT_VALUE = "{0}/{1}";

	public override void Init(GWMenuElement parent)
	{
		// The base initialisation runs before any arc is created.
		base.Init(parent);

		var userData = GWGameState.Inst.UserData;
		// Weapons are counted by unique id, so duplicate owned weapons count once.
		int[] uniqueWeapons = HelperFunctions.GetUniqueValues(userData.WeaponsOwned, false);
		// With the default values, durations are 0.5 s for troops, 0.65 s for weapons and 0.8 s
		// for team slots. Banners and pets both get 0.95 s.
		CreateNewProgressArc(TroopsParent, "[TROOPS]",
			userData.CountUniqueTroops(), GWTroopDataMgr.Inst.GetTotalReleasedTroops,
			TroopsProgressBarColor);

		CreateNewProgressArc(WeaponsParent, "[SOULFORGE_TAB_WEAPONS]",
			uniqueWeapons.Length, GWGameState.Inst.WorldData.GetTotalReleasedWeapons,
			WeaponsProgressBarColor, AddAnimationTimes);

		// The team slot total is the free slot maximum plus one per VIP data entry.
		CreateNewProgressArc(TeamSlotsParent, "[TEAM_SLOTS]",
			userData.Teams.Length,
			GWGameState.Inst.Features.MaxFreeTeamSlots + GWGameState.Inst.VIPDataMgr.VIPData.Length,
			TeamSlotsProgressBarColor, AddAnimationTimes * 2);

		CreateNewProgressArc(BannersParent, "[BANNERS]",
			userData.CountKingdomsOwned(-1), GWGameState.Inst.KingdomDataMgr.GetNumKingdomsUsed(-1, true),
			BannersProgressBarColor, AddAnimationTimes * 3);

		CreateNewProgressArc(PetsParent, "[PETS]",
			userData.CountPets(), PetDataMgr.Inst.CountReleasedPets(),
			PetsProgressBarColor, AddAnimationTimes * 3);
	}

	private void CreateNewProgressArc(GameObject parent, string title, int current, int total,
										Color progressBarColor, float extraDuration = 0.0f)
	{
		GWArcProgressBar arcProgressBar = NGUITools.AddChild(parent, ArcProgressBarPrefab.gameObject).
												GetComponent<GWArcProgressBar>();
		// Copies the prefab's rotation so each added copy matches the prefab.
		arcProgressBar.transform.localRotation = ArcProgressBarPrefab.transform.localRotation;
		arcProgressBar.SetLabels(title, string.Format(FORMAT_VALUE, current, total));

		arcProgressBar.FillSprite.color = progressBarColor;

		// The fill fraction uses float division, so 12 of 40 fills to 0.3. A total of 0 gives
		// infinity or NaN, which is passed on unchanged.
		arcProgressBar.AnimateFill((float)current / total, FillAnimationDuration + extraDuration, FillAnimationEaseType);
	}
}

/*
 * Builds one guild rank card. Init labels the rank-name buttons, then starts InitAsync on the game
 * state, which writes the heading, creates a label for each rank feature plus one for the member
 * count, lays them out, and loads the rank icon. The returned Coroutine finishes once the icon
 * load it started has finished, so callers can wait on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildRankDisplay : GWButton
{
	public UILabel Heading;
	public UITexture BackgroundTexture;
	public UITexture RankIcon;
	public GWSizer FeaturesSizer;
	public UILabel FeatureLabelPrefab;

	public GWButton[] RankNameButtons;

	protected UILabel[] FeatureLabels;

	public int Rank { get; protected set; }

	public Coroutine Init(GWMenu parent, int rank, string[] featuresForRank, int currentMembers, int maxMembers, string[] rankNames)
	{
		base.Init(parent);

		Rank = rank;
		HighlightFadingMax = 1f;

		// Buttons and rankNames are paired by index, so rankNames needs at least as many entries
		// as there are buttons.
		for (int rankNameIndex = 0; rankNameIndex < RankNameButtons.Length; rankNameIndex++)
		{
			RankNameButtons[rankNameIndex].Init(parent);
			RankNameButtons[rankNameIndex].Label.TextId(rankNames[rankNameIndex]);
		}

		return GWGameState.Inst.StartCoroutine(InitAsync(featuresForRank, currentMembers, maxMembers));
	}

	protected IEnumerator InitAsync(string[] featuresForRank, int currentMembers, int maxMembers)
	{
		List<Coroutine> runningCoroutines = new();

		// Rank is zero-based, so rank 0 shows as "1".
		Heading.TextId("[RANK_N]", Rank + 1);

		FeatureLabels = new UILabel[featuresForRank.Length];
		for (int i = 0; i < featuresForRank.Length; i++)
		{
			string feature = featuresForRank[i];
			UILabel instance = FeaturesSizer.gameObject.InstantiateChild(FeatureLabelPrefab);
			instance.TextId(feature);

			FeatureLabels[i] = instance;
		}
		// The member count goes onto its own created label, leaving the prefab untouched.
		UILabel memberCountLabel = FeaturesSizer.gameObject.InstantiateChild(FeatureLabelPrefab);
		memberCountLabel.TextId("[WIN_LOSS_COMPARISON]", currentMembers, maxMembers);

		// The sizer is refreshed only after all feature labels and the member label exist, so it
		// lays them out in a single pass.
		FeaturesSizer.ForceRefresh();

		var fileBase = HelperFunctions.GetGuildRankFileBase(Rank);
		// Once the texture loads, the icon is fitted to its widget, and this coroutine is
		// collected so InitAsync can wait for it.
		runningCoroutines.Add(RankIcon.SetTextureName(HelperFunctions.GetGuildRankPath(), fileBase, maintainAspectRatio: false, associateTextureWithWidget: true, onTextureLoaded: () =>
			RankIcon.FitInWidget(HelperFunctions.GetGuildRankPath(), fileBase)
			));

		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}
	}
}

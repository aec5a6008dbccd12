using System;
using UnityEngine;

public class PetRescueFightStage : LiveEventsFightStage
{
	public UILabel Stage;
	public UILabel Subtitle;
	public UITexture StageIcon;
	public UILabel StageLevel;

	private LiveEventsData eventData;
	private LiveEventsReward eventReward;

	public override void Init(LiveEventsData eventsData, LiveEventsReward eventsReward, Action callback)
	{
		// With either argument null, nothing is stored and base.Init is not called.
		if (eventsData == null || eventsReward == null)
		{
			return;
		}

		eventData = eventsData;
		eventReward = eventsReward;
		base.Init(eventData, eventReward, callback);
		InitInfo();
	}

	private void InitInfo()
	{
		// Index is zero-based, so the label shows Index + 1.
		Stage.TextId("[BATTLE_N]", new object[] { HelperFunctions.LocalizeInt(eventReward.Index + 1) });

		// Complete hides the icon; Unclaimed and Active use the normal subtitle. Other states
		// leave the subtitle unchanged.
		if (eventReward.State == LiveEventsReward.RewardState.Complete)
		{
			Subtitle.TextId("[PET_STAGE_FINISHED]");
			StageIcon.gameObject.SetActive(false);
		}
		else if (eventReward.State == LiveEventsReward.RewardState.Unclaimed || eventReward.State == LiveEventsReward.RewardState.Active)
		{
			Subtitle.TextId("[PET_STAGE]");
		}

		// The last stage replaces the subtitle with the pet's name and loads its image; with 5
		// stages, that is Index 4.
		if (eventReward.Index == (eventData.RewardStageArray.Length - 1))
		{
			PetData petData = PetDataMgr.Inst.GetPetData(eventData.GachaTroop);
			if (petData != null)
			{
				Subtitle.TextId(petData.Name);

				string texturePath = string.Empty;
				string fileBase = string.Empty;
				texturePath = HelperFunctions.GetPetTextureFilePath(petData.FileBase);
				fileBase = petData.FileBase;
				StageIcon.SetTextureName(texturePath, fileBase, false, false, default(Rect), delegate ()
				{
					StageIcon.FitInWidget(texturePath, fileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
					}, false);
			}
		}
	}

	public override void UpdateProgress(LiveEventsData eventsData, LiveEventsReward eventsReward)
	{
		// With either argument null, the base update and the level label are both skipped.
		if (eventsData == null || eventsReward == null)
		{
			return;
		}
		base.UpdateProgress(eventsData, eventsReward);
		StageLevel.text = HelperFunctions.LocalizeInt(eventsReward.Level);
	}
}
#pragma warning restore CS0618 // Type or member is obsolete

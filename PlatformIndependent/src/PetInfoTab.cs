/*
 * Shows an event pet's name, type and image over the event kingdom's background, plus one bonus
 * row per pet effect level from the economy model. InitInfo builds the pet and looks up the
 * kingdom. UpdateProgress fills the bonus rows from the user's own progress for that pet, or from
 * a fresh progress object when the user has none.
 */
using System;
using UnityEngine;
using static PetUpgradeMenuBonus;

#pragma warning disable CS0618 // Type or member is obsolete
public class PetInfoTab : LiveEventsMenuTab
{
	public UIWidget BackgroundArea;
	public UILabel PetName;
	public UILabel PetDesc;
	public UITexture PetBackground;
	public UITexture PetImage;
	public BonusInfoDisplay[] Bonuses;
	public Color inactiveText;
	public Color activeText;

	protected KingdomData eventKingdom;
	/// <summary>
	/// Created from GachaTroop in InitInfo, or lazily in UpdateProgress if a refresh comes first.
	/// </summary>
	private PetDataProgress pet;
	protected bool isInited;

	public PetInfoTab()
	{
	}

	public void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		if (liveEventsData == null)
		{
			return;
		}

		InitInfo();
		isInited = true;
		UpdateProgress();
	}

	public override void RefreshData()
	{
		base.RefreshData();
		UpdateProgress();
	}

	protected virtual void UpdateProgress()
	{
		if (liveEventsData == null)
		{
			return;
		}

		int[] effects = GWGameState.Inst.EconomyModel.PetEffect_Levels;
		if (pet == null)
		{
			pet = new PetDataProgress(liveEventsData.GachaTroop);
		}
		if (pet == null)
		{
			return;
		}
		// Uses the user's own progress when they have this pet, and otherwise the fresh default in
		// pet.
		PetDataProgress petDataProgress = GWGameState.Inst.UserData.GetPetProgress(pet.PetId);
		if (petDataProgress == null)
		{
			petDataProgress = pet;
		}

		// The number of rows shown is the smaller of the effect levels and Bonus rows. For
		// example, 4 levels with 6 rows show rows 0 to 3 and hide rows 4 and 5.
		int shownCount = Mathf.Min(effects.Length, Bonuses.Length);
		int i = 0;
		for (i = 0; i < shownCount; i++)
		{
			Bonuses[i].ParentObject.gameObject.SetActive(true);
			Bonuses[i].Init(petDataProgress, effects[i], new Color?(inactiveText), new Color?(activeText));
		}
		// Rows past shownCount are hidden, so rows left from a longer earlier list do not stay
		// visible.
		while (i < Bonuses.Length)
		{
			Bonuses[i].ParentObject.gameObject.SetActive(false);
			i++;
		}
		isInited = true;
	}

	protected virtual void InitInfo()
	{
		if (liveEventsData == null)
		{
			return;
		}

		pet = new PetDataProgress(liveEventsData.GachaTroop);
		if (pet == null)
		{
			return;
		}
		eventKingdom = KingdomDataMgr.Inst.GetKingdomData(liveEventsData.Kingdom);
		// If the event's kingdom is not found, a fixed fallback id is used.
		if (eventKingdom == null)
		{
			eventKingdom = KingdomDataMgr.Inst.GetKingdomData(3000);
		}
		string fileBase = pet.PetData.FileBase;
		SetBackgrounds(PetBackground, BackgroundArea, eventKingdom.FileBase);
		// The image is fitted to the widget in the callback, once its texture has loaded.
		PetImage.SetTextureName(HelperFunctions.GetPetTextureFilePath(fileBase), fileBase, false, false, default(Rect), delegate ()
		{
			PetImage.FitInWidget(HelperFunctions.GetPetTextureFilePath(fileBase), fileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
			}, false);
		PetName.TextId(pet.PetData.Name);
		PetDesc.TextId(pet.PetData.GetPetTypeString());
		UpdateProgress();
	}
}

/// <summary>
/// Fight tab for class events. SetupButtons works out whether the player owns the event's class,
/// hands that flag to every ClassEventFightStage before initialising each stage display with its
/// index, and then shows the remaining energy. InitInfo picks the event kingdom and the arena
/// backgrounds before building the buttons. RefreshData reapplies the stored flag, and
/// UpdateProgress moves the menu selection to a preferred stage.
/// </summary>
public class ClassEventFightTab : LiveEventsFightTab
{
	public UILabel StageReward;
	public UITexture RewardIcon;
	public UILabel RewardAmount;

	public bool HasClass;

	public override void Init( GWMenuElement parent)
	{
		base.Init(parent);

		if (liveEventsData == null)
			return;
	}

	public override void Activate()
	{
		base.Activate();
	}

	protected override void SetupButtons()
	{
		var userData = GWGameState.Inst.UserData;
		// HasClass is computed only here; RefreshData reuses this stored value without asking the
		// user data again.
		HasClass = userData.HasClass(GWUserData.GetClassCodeFromId(liveEventsData.GachaTroop));

		for(int i = 0; i < FightStageDisplays.Length; ++i)
		{
			var fightStage = FightStageDisplays[i] as ClassEventFightStage;
			if(fightStage != null)
				fightStage.SetHasClass(HasClass);

			FightStageDisplays[i].Init(liveEventsData, new LiveEventsReward() { Index = i }, OnFightButtonClick);
        }

		if(energyRemaining == null)
			return;

		energyRemaining.TextId("[N_REMAINING]", HelperFunctions.LocalizeInt(liveEventsData.Energy));
	}

	public override void RefreshData()
	{
		base.RefreshData();

		if(liveEventsData == null)
			return;

		for (int i = 0; i < FightStageDisplays.Length; ++i)
		{
			var fightStage = FightStageDisplays[i] as ClassEventFightStage;
			if (fightStage != null)
				fightStage.SetHasClass(HasClass);
		}
	}

	protected override void InitInfo()
	{
		eventKingdom = KingdomDataMgr.Inst.GetKingdomData(liveEventsData.Kingdom);
		if(eventKingdom == null)
			eventKingdom = KingdomDataMgr.Inst.GetKingdomData(KingdomIds.BrokenSpire);

		SetBackgrounds(buttonBackgrounds, tabBackground, "Arena");
		SetupButtons();
	}

	protected override void UpdateProgress()
	{
		base.UpdateProgress();

		GWMenuElement preference = null;
		// Picks the first enabled class stage, or failing that the first class stage in any state.
		// For example, stages [disabled, enabled, enabled] select index 1, and all-disabled stages
		// select index 0. Stages of other types are skipped.
		for(int i = 0; i < FightStageDisplays.Length; ++i)
		{
			var classEventFightStage = FightStageDisplays[i] as ClassEventFightStage;
			if(classEventFightStage == null)
				continue;

			if(!classEventFightStage.Disabled)
			{
				preference = classEventFightStage;
				break;
			}
			else if(preference == null)
				preference = classEventFightStage;
		}

		if(preference != null)
		{
			InitialSelection = preference;
			Menu.SelectedElement = InitialSelection;
		}
	}
}

/*
 * Forms the base tab for an event overview. It looks up the event's kingdom, shows the remaining
 * battles and runs a coroutine that updates a countdown label for the next energy. Progress and
 * damage text are left to subclasses, and the base methods only log an error. The coroutine starts
 * from both Init and OnEnable, but only once isInited is set, data is present and the object is
 * active. OnDisable stops it.
 */
using System;
using UnityEngine;

public class LiveEventsOverviewTab : LiveEventsMenuTab
{
	public UIWidget BackgroundArea;

	/// <summary>
	/// Set in InitInfo. If the event's kingdom is not found, a fixed fallback id is used instead.
	/// </summary>
	protected KingdomData eventKingdom;
	public UITexture Progress;
	public UILabel StageName;
	public UILabel StageProgress;
	public UIProgressBar StageBar;
	public UITexture Battles;
	public UILabel BattlesRemaining;
	public UILabel DamageDone;
	public UILabel NextEnergyTime;
	protected bool isInited;
	protected Coroutine UpdateEnergyLabelCoroutine;

	public LiveEventsOverviewTab()
	{
	}

	public void OnEnable()
	{
		// Before Init has run, this does nothing because isInited is still false.
		StartEnergyLabelUpdateCoroutine();
	}

	private void OnDisable()
	{
		StopEnergyLabelUpdateCoroutine();
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		if (liveEventsData == null)
		{
			return;
		}

		// InitInfo also calls UpdateProgress, so progress is written twice during Init.
		InitInfo();
		// This must be set before StartEnergyLabelUpdateCoroutine, which returns early while it is
		// false.
		isInited = true;
		UpdateProgress();
		StartEnergyLabelUpdateCoroutine();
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

		SetProgressData();
		SetBattlesRemaining();
		SetDamageDone();
		// Also set here, so a RefreshData with event data enables the energy coroutine even
		// without Init.
		isInited = true;
	}

	protected virtual void InitInfo()
	{
		if (liveEventsData == null)
		{
			return;
		}

		eventKingdom = KingdomDataMgr.Inst.GetKingdomData(liveEventsData.Kingdom);
		if (eventKingdom == null)
		{
			eventKingdom = KingdomDataMgr.Inst.GetKingdomData(3000);
		}

		UpdateProgress();
	}

	protected virtual void SetBattlesRemaining()
	{
		// An Energy of exactly 1 uses the singular text. Any other value, including 0, uses the
		// plural text.
		if (liveEventsData.Energy == 1)
		{
			BattlesRemaining.TextId("[BATTLE_REMAINING]", new object[] { liveEventsData.Energy });
		}
		else
		{
			BattlesRemaining.TextId("[N_BATTLES_REMAINING]", new object[] { liveEventsData.Energy });
		}
	}

	/// <summary>
	/// Subclasses must override this. The base version only logs an error.
	/// </summary>
	protected virtual void SetProgressData()
	{
		Debug.LogError("LiveEventsOverviewTab SetProgressData method not overriden");
	}

	protected virtual void SetDamageDone()
	{
		Debug.LogError("LiveEventsOverviewTab SetDamageDone method not overriden");
	}

    protected virtual void StartEnergyLabelUpdateCoroutine()
    {
        if (!gameObject.activeInHierarchy || liveEventsData == null || !isInited)
        {
            return;
        }

        // EndDate is treated as seconds and multiplied by 1000 to get the milliseconds the
        // converter takes.
        DateTime endDate = TimeUtil.EpochToDateTime(liveEventsData.EndDate * 1000L, true);

        // The running coroutine is stopped before a new one starts, so at most one updates the
        // label.
        StopEnergyLabelUpdateCoroutine();
        UpdateEnergyLabelCoroutine = StartCoroutine(HelperFunctions.LiveEventsEnergyInLabel(NextEnergyTime, endDate, liveEventsData.EnergyPerDay, "[MORE_BATTLES_TIMER]"));
    }

    protected void StopEnergyLabelUpdateCoroutine()
    {
        if (UpdateEnergyLabelCoroutine != null)
        {
            StopCoroutine(UpdateEnergyLabelCoroutine);
        }
        UpdateEnergyLabelCoroutine = null;
    }
}

/*
 * Shows slide-in banners for completed tasks and new mail, with at most three on screen at once.
 * Each game-state event starts one coroutine per notification. That coroutine waits until fewer
 * than three entries are active, instantiates an entry and claims a free slot, then hands off to
 * the shared AnimateEntry, which slides the entry in, holds it, slides it out and frees the slot.
 * NumActiveEntries gates creation, and SlotAnimating picks each entry's YOffsets row. Banners stay
 * hidden until the user data shows the second map quest complete and a name other than "unknown";
 * if that wait happened, they also wait until WorldMap is the top primary menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationMenu : GWMenu
{
    public GameObject OffsetGroup;
    public float StayDuration = 3.0f;
    public float AnimationDuration = 0.5f;
    public float[] YOffsets;
    public float StartXOffset;
    public NotificationEntry TaskCompletedEntryPrefab;

    /// <summary>
    /// Counts entries inside the shared AnimateEntry. It rises when that coroutine starts and falls
    /// after the slide-out.
    /// </summary>
    private int NumActiveEntries = 0;
    private const int MAX_NOTIFICATIONS_DISPLAYED = 3;

    /// <summary>
    /// One flag per slot, set when the slot is claimed and cleared after its entry slides out.
    /// </summary>
    private bool[] SlotAnimating = new bool[MAX_NOTIFICATIONS_DISPLAYED];

    protected WaitForSeconds StayDurationYield;

    private void Start()
    {
        GWGameState.Inst.OnTaskRewardsGained += OnTasksCompleted;
        GWGameState.Inst.OnGotMail += OnGotMail;
    }

    private void OnTasksCompleted(TaskCompleteData[] completedTasks)
    {
        // Staggers entries by queue position. With one entry active and two new tasks, the delays
        // are 0.15 s and 0.3 s. Position 3 and above gets no delay.
        int offset = NumActiveEntries;
        for (int i = 0; i < completedTasks.Length; i++)
        {
            int illuminatedPosition = offset + i;
            float delay = illuminatedPosition >= MAX_NOTIFICATIONS_DISPLAYED ? 0.0f : 0.15f * illuminatedPosition;
            GWMaster.Inst.StartCoroutine(AnimateEntry(completedTasks[i], delay));
        }
    }
    private void OnTasksCompleted(List<UserTask> completedTasks)
    {
        int offset = NumActiveEntries;
        for (int i = 0; i < completedTasks.Count; i++)
        {
            int illuminatedPosition = offset + i;
            float delay = illuminatedPosition >= MAX_NOTIFICATIONS_DISPLAYED ? 0.0f : 0.15f * illuminatedPosition;
            GWMaster.Inst.StartCoroutine(AnimateEntry(completedTasks[i], delay));
        }
    }

    private void OnGotMail()
    {
        int offset = NumActiveEntries;
        float delay = offset >= MAX_NOTIFICATIONS_DISPLAYED ? 0.0f : 0.15f * offset;
        GWMaster.Inst.StartCoroutine(AnimateNewMailEntry(delay));
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Never reports a controller event as handled.
        return false;
    }

    NotificationEntry CreateEntry(out int slot)
    {
        slot = GetInactiveSlot();
        return OffsetGroup.InstantiateChild(TaskCompletedEntryPrefab);
    }

    private IEnumerator AnimateEntry(TaskCompleteData userTask, float delay)
    {
        //ceck the number of notification object
        while (NumActiveEntries >= MAX_NOTIFICATIONS_DISPLAYED)
        {
            // Polls at each end of frame until fewer than three entries are animating.
            yield return HelperFunctions.waitForEndOfFrame;
        }
        //create container
        int slot;
        var taskEntry = CreateEntry(out slot);
        // A null task gets the parameterless Init.
        if (userTask == null)
        {
            taskEntry.Init();
        }
        else
        {
            taskEntry.Init(userTask);
        }
        yield return GWMaster.Inst.StartCoroutine(AnimateEntry(taskEntry, delay, slot));
    }

    private IEnumerator AnimateEntry(UserTask userTask, float delay)
    {
        // check the number of notification object
        while (NumActiveEntries >= MAX_NOTIFICATIONS_DISPLAYED)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }
        //create container
        int slot;
        var taskEntry = CreateEntry(out slot);
        if (userTask == null)
        {
            taskEntry.Init();
        }
        else
        {
            taskEntry.Init(userTask);
        }
        yield return GWMaster.Inst.StartCoroutine(AnimateEntry(taskEntry, delay, slot));
    }

    /// <summary>
    /// animate for new mail
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    private IEnumerator AnimateNewMailEntry(float delay)
    {
        while (NumActiveEntries >= MAX_NOTIFICATIONS_DISPLAYED)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }
        int slot;
        var taskEntry = CreateEntry(out slot);
        taskEntry.InitMail("[NEW_MAIL]", string.Empty);
        yield return GWMaster.Inst.StartCoroutine(AnimateEntry(taskEntry, delay, slot));
    }

    private IEnumerator AnimateEntry(NotificationEntry entry, float delay, int slot, float duration = 0.3f)
    {
        // The WaitForSeconds is cached on first use, so later changes to StayDuration have no
        // effect.
        if (StayDurationYield == null)
            StayDurationYield = new WaitForSeconds(StayDuration);

        // The count rises before the visibility wait, so entries that are held back still take up
        // one of the three places.
        NumActiveEntries++;

        Transform entryTransform = entry.transform;
        bool waitForWorldMap = false;

        // Starts off to the side at StartXOffset on the slot's row, hidden until it may be shown.
        entryTransform.localPosition = new Vector3(StartXOffset, YOffsets[slot]);

        entry.gameObject.SetActive(false);

        while (GWGameState.Inst == null || GWGameState.Inst.UserData == null || !GWGameState.Inst.UserData.IsSecondMapQuestComplete() || GWGameState.Inst.UserData.Name == "unknown")
        {
            waitForWorldMap = true;
            // Rechecks the user data once every StayDuration.
            yield return StayDurationYield;
        }

        if (waitForWorldMap)
        {
            // Checked only if the user-data wait actually looped; otherwise the entry shows
            // without looking at the top menu.
            while (GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu().GetType() != typeof(WorldMap))
            {
                yield return HelperFunctions.WaitHalfSecond;
            }
        }

        entry.gameObject.SetActive(true);

        Vector3 targetPosition = entryTransform.localPosition;
        targetPosition.x = 0;

        // Slides to x 0 with easeInBack, holds for StayDuration, then slides back to StartXOffset
        // with easeOutBack. The same delay and duration apply to both moves.
        yield return HelperFunctions.MoveToTransform(entryTransform, targetPosition, duration, delay, iTween.EaseType.easeInBack);
        yield return StayDurationYield;

        targetPosition.x = StartXOffset;
        yield return HelperFunctions.MoveToTransform(entryTransform, targetPosition, duration, delay, iTween.EaseType.easeOutBack);

        entry.gameObject.SetActive(false);
        // The slot and the count are freed only after the slide-out, which lets waiting coroutines
        // go on.
        SlotAnimating[slot] = false;
        NumActiveEntries--;
    }

    /// <summary>
    /// Returns the lowest free slot and marks it as taken. If none is free, it logs an error and
    /// falls back to slot 0.
    /// </summary>
    private int GetInactiveSlot()
    {
        for (int i = 0; i < MAX_NOTIFICATIONS_DISPLAYED; i++)
        {
            if (!SlotAnimating[i])
            {
                SlotAnimating[i] = true;
                return i;
            }
        }

        Debug.LogError("TaskCompleteMenu.GetInactiveSlot() failed to find inactive slot!");
        return 0;
    }
}

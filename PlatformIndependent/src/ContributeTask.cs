using UnityEngine;

/// <summary>
/// This class encapsulates behaviour for the contribute task class.
/// </summary>
public class ContributeTask : GWButtonDraggable
{
    /// <summary>
    /// Gameobject to display when task is completed
    /// </summary>
    public GameObject complete;

    /// <summary>
    /// Gameobject to display when task is not yet completed
    /// </summary>
    public GameObject incomplete;

    /// <summary>
    /// Background sticker
    /// </summary>
    public UITexture background;

    /// <summary>
    /// Reward for completing
    /// </summary>
    public GuildRewardItem TaskReward;

    public UITexture rewardBackground;

    /// <summary>
    /// Current gold progress
    /// </summary>
    public UISlider GoldTaskSlider;

    /// <summary>
    /// Current progress on task
    /// </summary>
    public UILabel GoldTaskValue;

    /// <summary>
    /// Title for this task
    /// </summary>
    public UILabel title;

    /// <summary>
    /// Is it completed
    /// </summary>
    public bool completed = false;

    /// <summary>
    /// Id for this task
    /// </summary>
    public int id = 0;

    /// <summary>
    /// The task object
    /// </summary>
    public SimpleGuildTaskData taskData;

    /// <summary>
    /// The gem color of this task
    /// </summary>
    public GemColor color;

    /// <summary>
    /// Initializes this task data
    /// </summary>
    public void Init(GuildData guildData, SimpleGuildTaskData taskData, int taskNumber, GemColor taskColor, GWMenuElement parent)
    {
        base.Init(parent);

        //set the texture properties
        background.SetTextureName(HelperFunctions.GetBackgroundTextureFilePath(GuildTaskDisplayStatue.KingdomFilebases[(int)taskColor]), GuildTaskDisplayStatue.KingdomFilebases[(int)taskColor]);
        color = taskColor;

        // what is our current progess with this task
        float value;
        // TasksCompleted per colour is the index of the task in progress: lower numbers are done
        // and higher ones are not yet reached.
        if (taskNumber == guildData.TasksCompleted[(int)taskColor])
        {
            // The ratio is clamped to 0..1; for example 300 gold against a cost of 1200 gives
            // 0.25.
            value = Mathf.Clamp01(
                guildData.TaskProgress[(int)taskColor] / (float)taskData.Cost);
            GoldTaskValue.text = string.Format("{0}/{1}",
                HelperFunctions.LocalizeInt(guildData.TaskProgress[(int)taskColor]), HelperFunctions.LocalizeInt(taskData.Cost));
        }
        else if (taskNumber < guildData.TasksCompleted[(int)taskColor])
        {
            //THIS IS A COMPLETE TASK
            value = Mathf.Clamp01(taskData.Cost);
            // A finished task shows its full cost as progress instead of the stored progress,
            // which belongs to the current task.
            GoldTaskValue.text = string.Format("{0}/{1}",
                HelperFunctions.LocalizeInt(taskData.Cost), HelperFunctions.LocalizeInt(taskData.Cost));
            SetComplete(true);
        }
        else
        {
            //THIS TASK IS not yet reached, so we haven't put any gold into it
            value = 0f;
            GoldTaskValue.text = string.Format("{0}/{1}", HelperFunctions.LocalizeInt(0), HelperFunctions.LocalizeInt(taskData.Cost));
        }

        GoldTaskSlider.value = value;
        // Task numbers are zero-based, so the title shows the number plus one.
        title.TextId("[TASK_N]", HelperFunctions.LocalizeInt(taskNumber + 1));
        TaskReward.Init(taskData.Type, taskData.Reward);

        string atlasFileName = string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY);
        // The colour tint and fit wait for the texture callback, since the atlas loads
        // asynchronously.
        rewardBackground.SetTextureName(atlasFileName, "spell_mastery_circle_big", false, true, new System.Action(() => {

            this.rewardBackground.color = HelperFunctions.GemColorToColor(taskColor);
            rewardBackground.FitInWidget(atlasFileName, "spell_mastery_circle_big", GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
        }));

        // id holds the zero-based task number, not a server id.
        id = taskNumber;
        this.taskData = taskData;
    }

    /// <summary>
    /// Turns on or off the components to indicate the current status of this task
    /// </summary>
    /// <param name="newStatus"></param>
    public void SetComplete(bool newStatus)
    {
        if (newStatus)
        {
            complete.SetActive(true);
            incomplete.SetActive(false);
            completed = true;
        }
        else
        {
            complete.SetActive(false);
            incomplete.SetActive(true);
            completed = false;
        }

    }

    /// <summary>
    /// update the visuals in the gui
    /// </summary>
    /// <param name="finished"></param>
    public void UpdateProgress(bool finished, int progress)
    {
        // check to see if the task has been completed
        // if so, set the progress bar to full
        if (finished)
        {
            SetComplete(finished);
            // Clamp01 of a positive cost gives 1, a full bar.
            GoldTaskSlider.value = Mathf.Clamp01(taskData.Cost);
            GoldTaskValue.text = string.Format("{0}/{1}", HelperFunctions.LocalizeInt(taskData.Cost), HelperFunctions.LocalizeInt(taskData.Cost));
        }
        // if its not yet finished, adjust the progress bar
        else
        {
            // The float cast avoids integer division; a cost of 0 would produce an infinite or NaN
            // ratio before the clamp.
            GoldTaskSlider.value = Mathf.Clamp01(progress / (float)taskData.Cost);
            GoldTaskValue.text = string.Format("{0}/{1}", HelperFunctions.LocalizeInt(progress), HelperFunctions.LocalizeInt(taskData.Cost));
        }

    }


}

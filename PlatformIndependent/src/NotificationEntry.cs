/*
 * Fills one notification row with a title, a value and either a reward icon or a mail icon. Each
 * task overload works out a reward type, amount and id from its input and hands them to
 * Init(string, string, RewardType, int), which sets the labels and picks the icon. InitMail sets
 * the labels and shows the mail icon instead of the reward icon.
 */
using System;
using UnityEngine;
using Loc = LocalizationMgr;

public class NotificationEntry : MonoBehaviour
{
    public UIWidget Parent;
    public UILabel Title;
    public UILabel Value;
    public UITexture Icon;

    public UISprite MailIcon;

    public void Init()
    {
        // Random.Range with integer bounds excludes the maximum, so this shows +1 to +99 with a
        // gold icon.
        UILabelExtensionEx.TextId(Value, string.Format("+{0}", UnityEngine.Random.Range(1, 100)));

        IconTextureHelper.SetTextureFromType(RewardType.Gold, 0, Icon);
    }

    public void Init(TaskCompleteData userTask)
    {
        if (userTask == null)
        {
            Debug.LogError("No user task!");
            return;
        }

        // Null or empty arrays count as having no rewards, and the method leaves early when both
        // are empty.
        bool hasCardRewards = userTask.TaskCompleteRewards != null && userTask.TaskCompleteRewards.Length > 0;
        bool hasSimpleRewards = userTask.TaskCompleteSimpleRewards != null && userTask.TaskCompleteSimpleRewards.Length > 0;

        if (!hasCardRewards && !hasSimpleRewards)
        {
            Debug.LogError("No rewards given for user task: " + userTask.TaskId);
            return;
        }

        // Count is a placeholder that both branches below overwrite, because the early return
        // means at least one list is filled.
        RewardType rewardType = RewardType.Count;
        int amount = 0;
        int id = 0;

        // Simple rewards take precedence over card rewards, and only the first entry of the chosen
        // list is shown.
        if (hasSimpleRewards)
        {
            SimpleReward reward = userTask.TaskCompleteSimpleRewards[0];

            rewardType = reward.AsRewardTypeContainer.RewardType;
            amount = reward.Amount;
            id = reward.AsRewardTypeContainer.Id;
        }
        else if (hasCardRewards)
        {
            UnlockData reward = userTask.TaskCompleteRewards[0];

            ResourceCardManager.GetCardDataFromUnlockData(reward, out rewardType, out amount, out id);
        }

        // Chat rewards get an unlock or new-title message with the reward's localized name; every
        // other type keeps the generic task text.
        string itemText = "[TASK_COMPLETED]";

        switch (rewardType)
        {
            case RewardType.ChatPortrait:
            case RewardType.ChatEmoji:
            case RewardType.ChatSticker:
            {
                itemText = Loc.GetText("[UNLOCKED_N]", Loc.GetText(RewardTypeHelperFunctions.GetName(rewardType, id)));
                break;
            }
            case RewardType.ChatTitle:
            {
                itemText = Loc.GetText("[NEW_TITLE_N]", Loc.GetText(RewardTypeHelperFunctions.GetName(rewardType, id)));
                break;
            }
        }

        Init(itemText, string.Format("+{0}", HelperFunctions.LocalizeInt(amount)), rewardType, id);
    }

    public void Init(string title, string value, RewardType rewardType, int id)
    {
        UILabelExtensionEx.TextId(Title, title);
        UILabelExtensionEx.TextId(Value, value);

        Icon.gameObject.SetActive(true);
        MailIcon.gameObject.SetActive(false);

        IconTextureHelper.SetTextureFromType(rewardType, id, Icon);
    }

    public void InitMail(string title, string value)
    {
        UILabelExtensionEx.TextId(Title, title);
        UILabelExtensionEx.TextId(Value, value);

        Icon.gameObject.SetActive(false);
        MailIcon.gameObject.SetActive(true);
    }

    public void Init(UserTask userTask)
    {
        RewardTypeConverters.RewardTypeContainer rewardTypeContainer = RewardTypeConverters.ConvertSimpleRewardToRewardType(userTask.Reward.Type, userTask.Reward.Data);

        Init("[TASK_COMPLETED]", string.Format("+{0}", HelperFunctions.LocalizeInt(userTask.Reward.Amount)), rewardTypeContainer.RewardType, rewardTypeContainer.Id);
    }
}

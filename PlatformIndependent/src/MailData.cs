using UnityEngine;
using System;

/// <summary>
/// A mail object representing a mail item sent to a hero or group.
/// </summary>
public class MailData
{
    /// <summary>
    /// The type of mail
    /// </summary>
    public enum MailType
    {
        SystemMessage,
        Reward,
        Gift,
        Collected
    }

    /// <summary>
    /// The id of the mail sent by the mail system.
    /// </summary>
    public string Id;

    /// <summary>
    /// The time (UTC) at which this mail item should appear for each hero receiving it
    /// </summary>
    public long Time;

    /// <summary>
    /// The time (UTC) at which this mail item should expire for each hero receiving it. 0 if the item has no expiration date.
    /// </summary>
    public long EndTime;
    /// <summary>
    /// The time (UTC) at which this mail item is moved to the collected mail box
    /// </summary>
    public long CollectedTime;

    /// <summary>
    /// The Name of icon to be shown, leave blank for none
    /// </summary>
    public string Icon;

    /// <summary>
    /// The title of the mail item
    /// </summary>
    public string Title;

    /// <summary>
    /// The message of the mail item. [RedN]"embedded markup" is supported, see http://unity3d.com/support/documentation/Components/script-GUIText.html
    /// </summary>
    public string Message;

    /// <summary>
    /// The <see cref="MailType"/> of mail this is
    /// </summary>
    public MailType Type;

    /// <summary>
    /// An array of values to be inserted into the mail title. Use [1]..[N] to represent each value to be inserted.
    /// For example, if there is only one value to be inserted, locale the title should be "First message is [1]". 
    /// This will NOT apply to message body.
    /// </summary>
    public string[] TextValuesTitle;

    /// <summary>
    /// An array of values to be inserted into the mail body. Use [1]..[N] to represent each value to be inserted. 
    /// For example, if there is only one value to be inserted, locale the body should be "First message is [1]". 
    /// This will NOT apply to message title.
    /// </summary>
    public string[] TextValuesMessage;


    /// <summary>
    /// Set the title to be a PMS localised resource. If this is not null TextValuesTitle will be ignored
    /// </summary>
    public ServerLocalizedString ServerLocalizedTitle;

    /// <summary>
    /// Set the message body to be a PMS localised resource. If this is not null TextValuesMessage will be ignored
    /// </summary>
    public ServerLocalizedString ServerLocalizedMessage;

    /// <summary>
    /// An array of localizable strings to be inserted into the message title. Set instead of TextValuesTitle
    /// </summary>
    public ServerLocalizedString[] ServerLocalizedTextValuesTitle;

    /// <summary>
    /// An array of localizable strings to be inserted into the mail body. Set instead of TextValuesMessage
    /// </summary>
    public ServerLocalizedString[] ServerLocalizedTextValuesMessage;

    /// <summary>
    /// Keeping this for server side use - not rendered anywhere in UI.
    /// </summary>
    public string Sender;

    public string GuildInviteGuildId;

    /// <summary>
    /// The <see cref="LootTable"/> to be used to generate the rewards delivered in this mail.
    /// </summary>
    public LootTable LootTable;

    /// <summary>
    /// Reward object for mail
    /// </summary>
    public SimpleReward[] SimpleRewardArray;
    
    /// <summary>
    /// Gets the title of the mail item
    /// </summary>
    public string GetTitle() 
    {
        string baseLocString;

        if (ServerLocalizedTitle != null)
        {
            baseLocString = ServerLocalizedTitle.GetLocalisedString();
        }
        else
        {
            baseLocString = Title;
        }

        // This changes TextValuesTitle in place, so after the first call the ids are already
        // kingdom names.
        if (TextValuesTitle != null)//convert all #'s to kingdom names by #
        {
            int kingdomid;
            for(int i = 0; i < TextValuesTitle.Length; i++)
            {
                // Only numbers from 3000 to 3999 are treated as kingdom ids; other numbers are
                // left as they are.
                if(Int32.TryParse(TextValuesTitle[i], out kingdomid) && kingdomid >= 3000 && kingdomid <= 3999)
                {
                    KingdomData data = KingdomDataMgr.Inst.GetKingdomData(kingdomid);
                    if(data != null)
                    {
                        TextValuesTitle[i] = data.Name;//convert it to the kingdom name
                    }
                }
            }
        }
        // Server localised values win over TextValuesTitle when both are set.
        if (ServerLocalizedTextValuesTitle != null)
        {
            return LocalizationMgr.GetText(baseLocString, (object[])HelperFunctions.GetLocalizedStrings(ServerLocalizedTextValuesTitle));
        }
        else if (TextValuesTitle != null)
        {
            return LocalizationMgr.GetText(baseLocString, (object[])LocalizationMgr.GetText(TextValuesTitle));
        }

        return LocalizationMgr.GetText(baseLocString);
    }

    /// <summary>
    /// Gets the message of the mail item
    /// </summary>
    public string GetMessage()
    {
        string baseLocString;

        if (ServerLocalizedMessage != null)
        {
            baseLocString = ServerLocalizedMessage.GetLocalisedString();
        }
        else
        {
            baseLocString = Message;
        }

        if (TextValuesMessage != null)//convert all #'s to kingdom names by #
        {
            int kingdomid;
            for (int i = 0; i < TextValuesMessage.Length; i++)
            {
                // Unlike the title, any number here is looked up as a kingdom id, with no range
                // check.
                if (Int32.TryParse(TextValuesMessage[i], out kingdomid))
                {
                    KingdomData data = KingdomDataMgr.Inst.GetKingdomData(kingdomid);
                    if (data != null)
                    {
                        TextValuesMessage[i] = data.Name;//convert it to the kingdom name
                    }
                }
            }
        }
        if (ServerLocalizedTextValuesMessage != null)
        {
            return LocalizationMgr.GetText(baseLocString, (object[])HelperFunctions.GetLocalizedStrings(ServerLocalizedTextValuesMessage));
        }
        else if (TextValuesMessage != null)
        {
            return LocalizationMgr.GetText(baseLocString, (object[])LocalizationMgr.GetText(TextValuesMessage));
        }

        return LocalizationMgr.GetText(baseLocString);
    }

    public DateTime EndDateTime
    {
        get
        {
            // An EndTime of 0 means no expiry but still becomes the epoch date, so check EndTime
            // before comparing dates.
            return TimeUtil.EpochToDateTime(EndTime);
        }
    }
    public DateTime StartDateTime
    {
        get
        {
            return TimeUtil.EpochToDateTime(Time);
        }
    }

    public DateTime CollectedDateTime
    {
        get
        {
            return TimeUtil.EpochToDateTime(CollectedTime);
        }
    }

    public bool IsGuildInvite
    {
        get
        {
            // Needs both the invite title key and a guild id; the title alone is not enough.
            return this.Title == "[GUILD_INVITE_MAIL_TITLE]" && !string.IsNullOrEmpty(this.GuildInviteGuildId);
        }
    }

    public bool IsClaimable {
        get
        {
            // Everything except a guild invite can be claimed.
            return !this.IsGuildInvite;
        }
    }

    public bool IsTroopRefund
    {
        get
        {
            return this.Title == "[TROOP_REFUND]";
        }
    }

    public bool HasRewards()
    {
        return this.SimpleRewardArray != null && this.SimpleRewardArray.Length > 0;
    }

    /// <summary>
    /// Reads the mailData argument, not this object. Reward and Collected types use the open or
    /// closed icon depending on isCollectedMail.
    /// </summary>
    public string GetMailIconSpriteName(MailData mailData, bool isCollectedMail)
    {
        string mailIcon;
        switch (mailData.Type)
        {
            case MailData.MailType.SystemMessage:

                mailIcon = "icon_mail_system";
                break;

            case MailData.MailType.Gift:

                mailIcon = "icon_mail_gift";
                break;

            default:
                if(isCollectedMail == true)
                {
                    mailIcon = "icon_mail_open";
                }
                else
                {
                    mailIcon = "icon_mail_closed";
                }

                break;
        }
        return mailIcon;
    }
}

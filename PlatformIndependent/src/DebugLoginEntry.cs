using UnityEngine;

/// <summary>
/// This is a helper class for saving debug login information.
/// </summary>
public class DebugLoginEntry : GWButton
{
    /// <summary>
    /// Game object contaning all debug login information to disable.
    /// </summary>
    public GameObject DisplayGroup;

    /// <summary>
    /// Label for displaying debug message.
    /// </summary>
    public UILabel MessageLabel;

    /// <summary>
    /// Background.
    /// </summary>
    public UISprite Bkg;

    /// <summary>
    /// Login entry data.
    /// </summary>
    public LoginEntry Data;

    /// <summary>
    /// Initialize the entry from the specified data.
    /// </summary>
    /// <param name="data">Data.</param>
    public void InitFromData(LoginEntry data)
    {
        Data = data;
        // Shows every field, including the password, in plain text on the label.
        MessageLabel.TextId(string.Format(
            "HeroName:'{0}' Environment:'{1}'\nUserName:'{2}' Password:'{3}' DefaultCfg:{4} BelongsToMe:{5} LocalUser:{6} MainLocalUser:{7}",
            Data.HeroName, Data.Environment, Data.UserName, Data.Password,
            Data.IsDefaultConfigEntry, Data.BelongsToMe, Data.LocalUser,
            Data.MainLocalUser));
        // Only the main local user gets the "my guild" backing; every other entry, including other
        // local users, uses the "other guild" one.
        if (Data.MainLocalUser)
        {
            Bkg.spriteName = "backing_my guild";
        }
        else
        {
            Bkg.spriteName = "backing_other guild";
        }
    }
}

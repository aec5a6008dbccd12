/*
 * Holds the serialized layout for a guild management screen. Tab records pair a ManageTypes value
 * with a toggle, a group object and child elements, alongside permission-based lists of objects to
 * hide and colliders to disable. It also holds the invite, leave and disband buttons, and values
 * whose setters are private to this class. Push, pop and enter defer to GWMenu, while the
 * controller handler reports every event as handled. FindMenuChild looks up a tab child by a
 * case-insensitive name fragment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GWGuildManagementMenu : GWMenu
{

    #region Guild Separation

    /// <summary>
    /// Contains the information for the rosters and who should be navigated to for each tag
    /// </summary>
    [Serializable]
    public class TabData
    {
        /// <summary>
        /// Each serialized entry ties one tab value to its toggle, its group object and the
        /// children that can be navigated to on that tab.
        /// </summary>
        public ManageTypes RosterType;
        public GWToggle Toggle;
        public GameObject ManageGroup;
        public GWMenuChild[] TabChildren;
    }

    /// <summary>
    /// Each tab is available from the manage menu
    /// </summary>
    public enum ManageTypes
    {
        Info,
        Ranks,
        Shield,
        Announcement,
        /// <summary>
        /// Count comes after the four real tabs, so its value (4) is the number of tabs.
        /// </summary>
        Count
    }

    /// <summary>
    /// Depending on the user's role, certain gameobjects and colliders should be shown and interactable.
    /// anything not shown for this user will be null
    /// </summary>
    public ShieldBorderToggle ShieldBorderButton;
    public ShieldEmblemToggle ShieldEmblemButton;
    public Transform GuildShieldHolder;

    /// <summary>
    /// While this is null, OnShieldRefresh returns at once.
    /// </summary>
    protected Shield GuildShield;

    public GameObject[] HideForNonPermittedUser;
    public Collider[] DisableColliderForNoPermittedUser;

    public GameObject[] HideForAboveLevel3Users;
    public Collider[] DisableColliderForAboveLevel3Users;

    public ManageTypes InitialManageType;
    public ManageTypes CurrentManageType;

    public List<TabData> ManageTabs = new List<TabData>();

    public GWMenu InviteMenuPrefab;

    public GWButton InviteButton;
    
    public GWButton LeaveButton;
    public GWButton DisbandButton;
    private bool LeaveButtonActive = false;
    
    /// <summary>
    /// These values can be set only inside this class; other code can only read them.
    /// </summary>
    public int RecruitmentStatusOnPush { get; private set; }
    public int PlayerLevelRequirementOnPush { get; private set; }
    public int InviteOnlyOnPush { get; private set; }
    public int RankTitleOnPush { get; private set; }
    public int ShieldColorOnPush { get; private set; }
    public int ShieldFrameColorOnPush { get; private set; }
    public int ShieldEmblemOnPush { get; private set; }
    public bool NavigatingTabPanel { get; set; }

    public override void OnPush()
    {
        base.OnPush();
    }

    public override void OnPop()
    {
        base.OnPop();
    }
    
    protected void OnShieldRefresh()
    {
        if (GuildShield == null)
        {
            return;
        }
    }

    public override void OnEnter()
    {
        base.OnEnter();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        
        // Every controller event is reported as handled and base.OnControllerEvent is never
        // reached, so no input falls through to GWMenu from this menu.
        return true;
    }
    
    public override void CloseMenu()
    {
    }

    private void GoToTab(ManageTypes type)
    {
    }

    public void ToggleOnManageType(ManageTypes type)
    {
    }

    private GWMenuChild FindMenuChild(GWMenuChild[] childList, string childName)
    {
        // Array.Find returns the first child in array order whose lower-cased name contains the
        // lower-cased fragment, or null when none matches. For example, "Input" matches a child
        // named "AnnouncementInputField". A null childList makes Array.Find throw
        // ArgumentNullException.
        GWMenuChild comp = Array.Find(childList, delegate(GWMenuChild e)
        {
            return e.name.ToLower().Contains(childName.ToLower());
        });


        return comp;
    }


    #region LeaveGuild

    public void OnLeavePressed()
    {
    }

    public static void OnLeaveResult(int result)
    {
    }

    private static IEnumerator LeaveGuildAsync()
    {
        yield break;
    }
    
    public void OnDisbandPressed()
    {
    }
    
    
    public void OnDisbandResult(int result)
    {
    }

    private IEnumerator DisbandGuildAsync()
    {
        yield break;
    }
    
    #endregion

    #region Invite
    public void OnInvitePressed()
    {
    }
    #endregion

    #region Announcement
    

	
    private GWInputField GetInputFieldFromArray(GWMenuChild[] checkArray)
    {
        return null;
    }

    private void InitAnnouncementTab()
    {
        
		
    }

    public void OnClickEditAnnouncementCancel()
    {
		
    }

    public void OnClickEditAnnouncementSubmit()
    {
		
    }

    private IEnumerator SubmitAnnouncementAsync()
    {
        yield break;
    }
    #endregion

    #endregion
}

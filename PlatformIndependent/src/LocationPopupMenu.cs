/*
 * A generic base for location popups built from LocationPopupButton fields. The static Init stores
 * the kingdom and must run before the menu is created. Awake then finds the subclass's buttons by
 * reflection and hides their backgrounds. On push, the kingdom background texture is loaded. Once
 * loaded, it is cut into each button's background, and the subclass's InitialiseMenu runs when
 * that completes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// T names the concrete subclass; its public fields are read with GetValue(this), so T must be the
/// type of this object.
/// </summary>
public abstract class LocationPopupMenu<T> : GWMenu
{
    /// <summary>
    /// This field is static and therefore shared by every popup of the same T. It holds whichever
    /// kingdom was last passed to Init.
    /// </summary>
    public static KingdomData KingdomData;
    public UILabel    Title;
    public UILabel    Subtitle;

    public QuestMenu QuestMenuPrefab;

    protected int KingdomId;
    protected List<LocationPopupButton> ButtonObjects = new List<LocationPopupButton>();
    
    public UIWidget BackgroundWidget;
    
    public static void Init(KingdomData kingdom)
    {
	    KingdomData = kingdom;
	    GWGameState.Inst.UserData.CurrentKingdomId = KingdomData.Id;
    }
    
    //Used to set values such as by kingdom colour
    protected virtual void GetUserValues()
    {
    }
    
    protected abstract void InitialiseMenu();

    protected virtual void Awake()
    {
        GetUserValues();
        SoundManager.Inst.PlayByPath("Sounds/FX/MenuWhoosh.mp3");
        // GetFields without binding flags returns only public instance and static fields, so only
        // public LocationPopupButton fields are collected.
        FieldInfo[] fields = typeof(T).GetFields();
        foreach (FieldInfo field in fields)
        {
            if (field.FieldType == typeof(LocationPopupButton))
            {
                LocationPopupButton button = field.GetValue(this) as LocationPopupButton;
                if (button != null)
                {
                    ButtonObjects.Add(button);
                }
            }
        }
        for (int i = 0; i < ButtonObjects.Count; i++)
        {
            if (ButtonObjects[i].Background != null)
                ButtonObjects[i].Background.gameObject.SetActive(false);
        }
    }

    public override void OnPush()
    {
	    Title.TextId(KingdomData.Name);
	    Subtitle.TextId(KingdomData.ByLine);
	    
        //Set up the background image for the menu
        GWTextureManager.Inst.LoadTexture( HelperFunctions.GetBackgroundTextureFilePath( KingdomData.FileBase ), null, null, false, false, default(Rect), OnBackgroundTextureLoaded);

        UpdateControllerIcons();
    }

    protected virtual void OnBackgroundTextureLoaded()
    {
        // The array is in ButtonObjects order, so each cutout lands on the matching button's
        // background.
        UITexture[] buttonBackgrounds = new UITexture[ButtonObjects.Count];

        for(int i = 0; i < buttonBackgrounds.Length; ++i)
            buttonBackgrounds[i] = ButtonObjects[i].Background;

        HelperFunctions.SetTextureCutout(buttonBackgrounds, BackgroundWidget, HelperFunctions.GetBackgroundTextureFilePath( KingdomData.FileBase ), KingdomData.FileBase, true, InitialiseMenu);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked)
            return true;

        // Deferred to the end of the frame, so the icons reflect the selection after the base
        // handler has processed this event.
        HelperFunctions.DoActionAtEndOfFrame(UpdateControllerIcons);

        return base.OnControllerEvent(controllerEvent);
    }

    protected virtual void UpdateControllerIcons()
    {
        if (ButtonObjects == null)
            return;

        for (int i = 0; i < ButtonObjects.Count; i++)
        {
            ButtonObjects[i].UpdateControllerIcon();
        }
    }
    
    public void ShowQuestMenuIfPossible()
    {
        GWGameState.Inst.UserData.CurrentKingdomId = KingdomData.Id;
	    int kingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
	    // A quest id of 0 means there is no quest. The message key is then built from the kingdom
	    // type, e.g. "[NO_AVAILABLE_QUESTS_IN_FACTION]" for a faction.
	    int objectiveId = GWGameState.Inst.UserData.GetKingdomQuestId(kingdomId);
	    
	    if(objectiveId == 0)
	    {
		    bool isFaction = KingdomData != null ? KingdomData.IsFaction : false;
		    string factionOrKingdom = isFaction ? "FACTION" : "KINGDOM";
		    MessageDialog.ShowMessage("[NO_QUESTS]", string.Format("[NO_AVAILABLE_QUESTS_IN_{0}]", factionOrKingdom), "[OK]");
	    }
	    else
	    {
		    // The popup is hidden before the quest menu is pushed on top of it.
		    gameObject.SetActive(false);
		    GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(QuestMenuPrefab);
	    }
    }
	
}

/*
 * Shows one hero class as a draggable button with its icon, name, level or locked state, champion
 * level and kingdom background, and opens a ClassDialog for it. SetClass fills all of this from a
 * HeroClassData and the player's progress in GWGameState, and it stores the callback and team list
 * it was given. Start subscribes to the user-data change event and OnDestroy removes that
 * subscription. Each change re-runs SetClass with the stored arguments, so the button follows the
 * player's progress.
 */
using System.Collections;
using UnityEngine;

public class HeroClassButton : GWButtonDraggable {
    public UISprite SelectedSprite;

    [HideInInspector]
	public string ButtonClassName;
	public UITexture ClassIcon;
	public UITexture BackgroundTexture;
	public UILabel ClassNameLabel;
	public UILabel LevelLabel;
	public GameObject LockedObject;
	[HideInInspector]
	public HeroClassData ClassData;
	public ClassDialog ClassDialog;
	public UILabel ChampionLevel;
	private System.Action< string > OnClassSelected;
	private TeamList LinkedTeamList;

    protected void Start() {
        if(GWGameState.Inst != null) {
            GWGameState.Inst.OnUserDataChanged += OnHeroDataRefresh;
        }
    }

    protected void OnDestroy() {
        if(GWGameState.Inst != null) {
            GWGameState.Inst.OnUserDataChanged -= OnHeroDataRefresh;
        }
    }

    public void SetClass(HeroClassData classData, System.Action<string> onClassSelected = null, TeamList linkedTeamList = null) {
        OnClassSelected = onClassSelected;
        this.ClassData = classData;
		LinkedTeamList = linkedTeamList;

        // A null class shows the coming-soon layout, and the refresh handler skips such buttons,
        // so they stay that way until SetClass is called again.
        if(classData == null) {
            BackgroundTexture.mainTexture = null;
            // The coroutines run on the game state object, so deactivating this button does not
            // stop them.
            GWGameState.Inst.StartCoroutine(IconTextureHelper.SetHeroClassImage(ClassIcon,"comingsoon"));
            ClassNameLabel.TextId("[COMING_SOON]");
            LevelLabel.gameObject.SetActive(false);
            LockedObject.SetActive(false);
            ChampionLevel.gameObject.SetActive(false);
        }else	{
            LevelLabel.gameObject.SetActive(true); 			//Class not null

            ButtonClassName = classData.Code;

            GWGameState.Inst.StartCoroutine(IconTextureHelper.SetHeroClassImage(ClassIcon, classData.Code));
            ClassNameLabel.TextId(classData.Name);

            HeroClassProgress playerClassData = null;
            // A class counts as unlocked only when the player's progress dictionary has an entry
            // under its code.
            if(GWGameState.Inst.UserData.ClassData != null && GWGameState.Inst.UserData.ClassData.ContainsKey(classData.Code)) {		//Unlocked
                playerClassData = GWGameState.Inst.UserData.ClassData[classData.Code];
                LevelLabel.TextId("[LEVEL_NUMBER]",playerClassData.Level);
                LockedObject.SetActive(false);

                // A champion level of zero hides the label; a positive level shows it again.
                if(playerClassData.ChampionLevel > 0) {
                    ChampionLevel.gameObject.SetActive(true);
                    ChampionLevel.text = HelperFunctions.LocalizeInt(playerClassData.ChampionLevel);
                }else{
                    ChampionLevel.gameObject.SetActive(false);
                }
            }else	{															//Locked
                LevelLabel.TextId("[LOCKED]");
                LockedObject.SetActive(true);
                ChampionLevel.gameObject.SetActive(false);
            }

            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(classData.KingdomId);
            // With no kingdom found, the background keeps whatever texture it had before.
            if(kingdomData != null) { 
                HelperFunctions.SetTextureAndOffset(BackgroundTexture,HelperFunctions.GetBackgroundTextureFilePath(kingdomData.FileBase),kingdomData.FileBase, 0.5f, 0.5f, false, HelperFunctions.ImageRatio.Automatic);
            }
        }

        // Every call clears the selected highlight, including refreshes triggered by user-data
        // changes.
        UpdateClassIsSelected(false);
    }

    public Coroutine ShowDialog() {
		return GWGameState.Inst.StartCoroutine(ShowDialogAsync());
    }
	public IEnumerator ShowDialogAsync() {
		// Passes whether the linked team list has a team selected, or false when no list was
		// given.
		yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(ClassDialog, init: new ClassDialog.InitData(ClassData, this, onClassSelected: OnClassSelected, linkedTeamList: LinkedTeamList != null ? LinkedTeamList.TeamIsSelected : false));
	}

	public void UpdateClassIsSelected(bool selected) {
		SelectedSprite.gameObject.SetActive(selected);
	}

    private void OnHeroDataRefresh() {
        if(ClassData == null) return;
        SetClass(ClassData, OnClassSelected, LinkedTeamList);
    }
}

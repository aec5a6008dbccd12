/*
 * Hosts a delve map. InitialiseMenuData stores the delve progress, and OnPush builds and
 * initialises a DelveMap with this menu as its parent, shows the help popup until its tutorial
 * step is done, and starts cycling tips. Controller input goes first to the help shortcut, then to
 * the map, then to the base menu.
 */
using System.Collections;
using UnityEngine;

public class DelveMenu : GWMenu, DelveMapParent
{
    public class InitData : GWMenuData
    {
        public DelveDataProgress DelveProgress;

        public InitData(DelveDataProgress delveProgress)
        {
            DelveProgress = delveProgress;
        }
    }

    [SerializeField] public DelveMap DelveMapPrefab;

    [SerializeField] public Transform DelveMapParent;

    [SerializeField] public UILabel CycleTipsLabel;
    [SerializeField] public float CycleTipDisplayTime;
    [SerializeField] public float CycleTipFadeTime;
    [SerializeField] public string[] CycleTips;

    private Coroutine CycleTipCoroutine;

    private DelveMap Map;

    private DelveDataProgress CurrentDelveProgress;

    public override bool InputBlocked { get { return base.InputBlocked; } }

    private GWMenuElement LastSelectedElement;

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        var initData = menuData as InitData;

        if (initData == null)
        {
            return;
        }

        CurrentDelveProgress = initData.DelveProgress;
    }

    public override void OnPush()
    {
        base.OnPush();

        // The map object is named after the delve Id, or NONE when no progress was supplied.
        Map = GameObjectExtension.InstantiateChild(DelveMapParent.gameObject, DelveMapPrefab, "DelveMap" + (CurrentDelveProgress != null ? CurrentDelveProgress.Id.ToString() : "NONE"));

        Map.Init(CurrentDelveProgress, this);

        // Help opens half a second after the push for as long as the help tutorial step is not
        // recorded as completed.
        if (!GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.DelveHelpPopup))
        {
            HelperFunctions.DoActionAfterDelay(delegate
            {
                ShowHelp();
            }, 0.5f);
        }

        CycleTipCoroutine = StartCoroutine(SetupCyclingTips());
    }

    public override void OnPop()
    {
        // Stops the endless tip loop when the menu leaves the stack.
        if (CycleTipCoroutine != null)
        {
            StopCoroutine(CycleTipCoroutine);
        }
    }

    public void RefreshDelveProgress(DelveDataProgress delveProgress)
    {
        CurrentDelveProgress = delveProgress;

        Map.RefreshMapData(CurrentDelveProgress);
    }

    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchDelveHelpMenu();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked)
        {
            return true;
        }

        // A left-stick click opens help and is still passed to the base menu afterwards; the map
        // never sees it.
        if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            ShowHelp();
        }
        else if (Map.OnControllerEvent(controllerEvent))
        {
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// The map uses this menu to run selector moves and to check whether it is the top menu.
    /// </summary>
    GWMenu DelveMapParent.GetParentMenu()
    {
        return this;
    }

    private IEnumerator SetupCyclingTips()
    {
        // Without a label or any tips, the coroutine ends at once and clears its handle.
        if (CycleTipsLabel == null || CycleTips == null || CycleTips.Length == 0)
        {
            CycleTipCoroutine = null;
            yield break;
        }

        var count = 0;

        CycleTipsLabel.TextId(CycleTips[count]);

        // Loops until stopped: show a tip, fade out, advance with wrap-around, fade in. Three tips
        // show in the order 0, 1, 2, 0.
        while (true)
        {
            yield return new WaitForSeconds(CycleTipDisplayTime);

            iTween.FadeTo(CycleTipsLabel.gameObject, iTween.Hash("alpha", 0f, "time", CycleTipFadeTime));

            yield return new WaitForSeconds(CycleTipFadeTime);

            count = (count + 1) % CycleTips.Length;

            CycleTipsLabel.TextId(CycleTips[count]);

            iTween.FadeTo(CycleTipsLabel.gameObject, iTween.Hash("alpha", 1f, "time", CycleTipFadeTime));

            yield return new WaitForSeconds(CycleTipFadeTime);
        }
    }
}

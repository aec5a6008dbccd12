/*
 * Fills a minigame choice button from a ChoiceButtonInfo and finishes only after its textures
 * load. InitAsync sets text, cost display and disabled state, then wires the click handler. It
 * then starts texture loads for background, icon and optional sub icon, plus any coroutines
 * SetupHelpData adds. It waits on each coroutine before refreshing sizers and setting HasLoaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MinigameChoiceButton : BaseChoiceButton
{
    public GWButtonCurrency ButtonCurrency;
    public GWSizer DescriptionSizer;

    protected override IEnumerator InitAsync(ChoiceButtonInfo choiceButtonInfo)
    {
        // A null info becomes a default one, so the reads below never hit a null info.
        if (choiceButtonInfo == null)
        {
            choiceButtonInfo = new ChoiceButtonInfo();
        }

        cachedChoiceData = choiceButtonInfo;
        isDisabled = choiceButtonInfo.Disabled;
        // A width of zero or less keeps the background's own width.
        if (choiceButtonInfo.Width > 0)
        {
            Background.width = choiceButtonInfo.Width;
        }

        Heading.TextId(choiceButtonInfo.Heading);
        Description.TextId(choiceButtonInfo.Description);

        Button.Init(Parent);
        // One of three layouts: disabled shows DisabledMessage with no cost; a cost list hides the
        // description and shows currencies; otherwise ButtonText fills the description and the
        // cost is hidden.
        if (isDisabled)
        {
            Description.TextId(choiceButtonInfo.DisabledMessage);
            Button.CurrencyParent.gameObject.SetActive(false);
        }
        else if (choiceButtonInfo.CurrencyCost != null)
        {
            Description.gameObject.SetActive(false);
            Button.SetCurrencies(choiceButtonInfo.CurrencyCost.ToArray(), false);
        }
        else
        {
            Button.CurrencyParent.gameObject.SetActive(false);
            Description.TextId(choiceButtonInfo.ButtonText);
        }

        Button.Disabled = isDisabled;

        // With an expiry time, a label coroutine drives Description, given the same message the
        // layout above chose.
        if (choiceButtonInfo.ExpiresTime > 0)
        {
            if (isDisabled)
            {
                StartCoroutine(HelperFunctions.SetStartsInLabel(Description, TimeUtil.EpochToDateTime(choiceButtonInfo.ExpiresTime, true),
                    choiceButtonInfo.DisabledMessage, choiceButtonInfo.DisabledMessage));
            }
            else
            {
                StartCoroutine(HelperFunctions.SetStartsInLabel(Description, TimeUtil.EpochToDateTime(choiceButtonInfo.ExpiresTime, true),
                    choiceButtonInfo.ButtonText, choiceButtonInfo.ButtonText));
            }
        }

        // Captured by the handler: every click closes the menu, but OnClickCallback runs on the
        // first click only.
        bool clicked = false;
        EventDelegate.Set(ButtonCurrency.OnClick, delegate
        {
            Menu.CloseMenu();
            if (clicked) { return; }

            if (choiceButtonInfo.OnClickCallback != null)
            {
                choiceButtonInfo.OnClickCallback();
            }

            clicked = true;
        });

        Button.ParentDragScrollView = Parent.GetComponentInChildren<UIDragScrollView>();

        List<Coroutine> coroutineList = new List<Coroutine>();
        // Loads start at once and their coroutines are kept for waiting; the UV rect is applied
        // only once the background texture is in place.
        coroutineList.Add(Background.SetTextureName(choiceButtonInfo.BackgroundFileName,
            choiceButtonInfo.BackgroundFileBase, false, true, new Rect(), delegate
            {
                Background.uvRect = choiceButtonInfo.MinigameButtonUVRect;
            }));
        coroutineList.Add(Icon.SetTextureName(choiceButtonInfo.ShieldIconFileName,
            choiceButtonInfo.ShieldIconFileBase, false, true, new Rect(), delegate
            {
                Icon.FitInWidget(choiceButtonInfo.ShieldIconFileName,
            choiceButtonInfo.ShieldIconFileBase);
            }));

        if (SubIcon != null)
        {
            // The sub icon shows only when the info has one; a missing SubIcon widget skips this.
            bool showSubIcon = choiceButtonInfo.SubShieldIcon != null;
            SubIcon.gameObject.SetActive(showSubIcon);

            if (showSubIcon)
            {
                coroutineList.Add(SubIcon.SetTextureName(choiceButtonInfo.SubShieldIcon.FileName,
            choiceButtonInfo.SubShieldIcon.FileBase, false, true, new Rect(), delegate
            {
                SubIcon.FitInWidget(choiceButtonInfo.SubShieldIcon.FileName,
            choiceButtonInfo.SubShieldIcon.FileBase);
            }));
            }
        }

        InitOverwrittenFunctionality(choiceButtonInfo);
        SetupHelpData(choiceButtonInfo, coroutineList);

        // Yielding each started coroutine in turn waits until all have finished, whatever order
        // they end in.
        for (int i = 0; i < coroutineList.Count; i++)
        {
            yield return coroutineList[i];
        }

        HelpSizer.ForceRefresh();

        if (DescriptionSizer)
        {
            DescriptionSizer.ForceRefresh();
        }

        HasLoaded = true;
    }
}

/*
 * Lists the kingdoms where a given traitstone can be found. InitialiseMenuData takes the
 * traitstone id from InitData and sets the name label from a text id padded to two digits, so id 7
 * gives "[RUNE07_NAME]". OnPush creates one list entry per kingdom that exists, is released and is
 * used. It then selects the first entry and scrolls the list to show it. Controller input goes to
 * the base menu unless input is blocked.
 */
using UnityEngine;

public class TraitstoneRegionMenu : GWMenu
{
    public UILabel TraitstoneName;
    public GWButtonScrollingList ButtonList;
    public UIDragScrollView DragScrollView;

    public class InitData : GWMenuData
    {
        public int TraitstoneId;

        public InitData(int traitstoneId)
        {
            TraitstoneId = traitstoneId;
        }
    }

    int TraitstoneId;

    #region Overrides
    /// <summary>
    /// When menuData is not an InitData, TraitstoneId and the name label keep their previous
    /// values.
    /// </summary>
    public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData data = menuData as InitData;
        if (data != null)
        {
            TraitstoneId = data.TraitstoneId;
            TraitstoneName.TextId(string.Format("[RUNE{0:D2}_NAME]", TraitstoneId));
        }
    }

    public override void OnPush()
    {
		// Kingdoms that are missing, unreleased or unused are skipped, as is any entry the list
		// fails to create.
		int[] regionIds = HelperFunctions.GetKingdomListForTraitstone(TraitstoneId);

        for (int i = 0; i < regionIds.Length; ++i)
        {
            KingdomData kd = KingdomDataMgr.Inst.GetKingdomData(regionIds[i]);
            if (kd == null || !kd.IsReleased || !kd.Used)
            {
                continue;
            }

            TraitstoneRegionsListEntry newEntry = (TraitstoneRegionsListEntry)ButtonList.CreateNewEntry();
            if (newEntry == null)
            {
                continue;
            }

            newEntry.Init(this);
			newEntry.ParentDragScrollView = DragScrollView;
            newEntry.SetData(kd);
        }

        // The shown index is set before the positions and bounds are refreshed, so the final call
        // scrolls against the laid-out entries.
        SelectedElement = ButtonList.GetEntry(0);
		ButtonList.SetShownEntryIndex(0);
		ButtonList.ItemSizer.RefreshPositions();
		ButtonList.UpdateBounds();
		ButtonList.KeepShownEntryOnscreen();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked)
        {
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }
    #endregion
}

/*
 * Shows a room card that lists the room's troops, with each TroopItemHolder slot showing the image
 * and name for the troop id at the same index. A slot remembers the file base it last showed and
 * skips reloading when the same troop comes again. ResetData clears that memory along with each
 * slot's image and name.
 */
using UnityEngine;

public class RoomCardTeam : RoomCard
{

    public TroopItemHolder[] TroopDisplays;

    public override void RefreshData()
    {
        base.RefreshData();

        if (this.CurrentRoomData == null) { return; }

        int[] troopIds = this.CurrentRoomData.TroopIds;
        for (int i = 0; i < this.TroopDisplays.Length; ++i)
        {
            // Slots past the end of the room's troop list, or every slot when the list is null,
            // get -1 instead of a troop id.
            int troopId = -1;
            if (troopIds != null && i < troopIds.Length)
            {
                troopId = troopIds[i];
            }
            // TroopItemHolder is a struct, so calling through the array element changes the
            // element in place and its cached file base is kept.
            this.TroopDisplays[i].SetTroopImageAndText(troopId);
        }
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
    }

    protected override Coroutine SetCardTexture()
    {
        string roomCardFileBase = CurrentRoomData.FileBase;
        string texfilepath = HelperFunctions.GetRoomCardTextureFilePath(roomCardFileBase);
        return CardImage.SetTextureName(texfilepath, roomCardFileBase);
    }

    protected override void SetText()
    {
    }

    public override void ResetData()
    {
        base.ResetData();
        if (this.TroopDisplays != null)
        {
            for (int i = 0; i < this.TroopDisplays.Length; ++i)
            {
                this.TroopDisplays[i].ResetData();
            }
        }
    }

    /// <summary>
    /// Holds one troop slot. currentTroopFileBase records what is shown so that a repeated refresh
    /// of the same troop does not load the texture again.
    /// </summary>
    [System.Serializable]
    public struct TroopItemHolder
    {

        public UITexture TroopImage;

        public UILabel TroopName;

        private string currentTroopFileBase;


        public Coroutine SetTroopImageAndText(int troopId)
        {
            GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
            return this.SetTroopImageAndText(troopData);
        }

        public Coroutine SetTroopImageAndText(GWTroopData troopData)
        {
            if (troopData == null)
            {
                // With no troop data, the slot shows "-", hides the image and clears the cache, so
                // the next real troop always loads.
                this.TroopName.text = "-";
                this.TroopImage.gameObject.SetActive(false);
                this.currentTroopFileBase = null;
                return null;
            }

            if (this.currentTroopFileBase == troopData.FileBase)
            {
                return null;
            }

            this.TroopImage.gameObject.SetActive(true);

            this.TroopName.TextId(troopData.GetTroopName());

            // if this specific troopData has already been loaded on the screen
            // skip this loading
            this.currentTroopFileBase = troopData.FileBase;

            return IconTextureHelper.SetTextureFromType(RewardType.Troop, troopData.Id, this.TroopImage);
        }

        public void ResetData()
        {
            this.TroopImage.gameObject.SetActive(false);
            this.TroopName.text = string.Empty;

            // Clearing the cache makes the next SetTroopImageAndText load again, even for the same
            // troop.
            this.currentTroopFileBase = null;
        }
    }


}

/*
 * Shows a cheat panel only when cheats are on and SaltyBet mode is off, and moves it between
 * hidden and shown positions. Start places the board at CheatPanelX and CheatPanelHideY with only
 * the expand button visible. SlideIn and SlideOut move the panel that GetActiveCheatPanel picks
 * (treasure or puzzle, by battle mode) and swap which of the expand and contract buttons is shown.
 */
using UnityEngine;

public class CheatPanelBoard : MonoBehaviour
{
	public GWButton ExpandButton;
	public GWButton ContractButton;
	public float CheatPanelX;
	public float CheatPanelHideY;
	public float CheatPanelShowY;
    public CheatButtonsPuzzle CheatButtonsPuzzle;

    public CheatButtonsTreasure CheatButtonsTreasure;

    private void Start()
    {
        gameObject.SetActive(GoWApplication.CHEATS && !GWGameState.Inst.IsSaltyBetMode());

        // Returning here skips the position defaults when the board has just deactivated itself.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // A value of exactly 0 counts as unset and is replaced with a fixed fallback, so 0 itself
        // cannot be configured.
        if (CheatPanelX == 0f)
        {
            Debug.LogWarning("CheatPanelX isn't set!");
            CheatPanelX = 400f;
        }
        if (CheatPanelHideY == 0f)
        {
            Debug.LogWarning("CheatPanelHideY isn't set!");
            CheatPanelHideY = -445f;
        }
        if (CheatPanelShowY == 0f)
        {
            Debug.LogWarning("CheatPanelShowY isn't set!");
            CheatPanelShowY = -1509f;
        }

        this.transform.localPosition = new Vector3(CheatPanelX, CheatPanelHideY, this.transform.localPosition.z);
        ContractButton.gameObject.SetActive(false);
    }

    public void SlideIn()
    {
        GameObject cheatPanel = GetActiveCheatPanel();

        // The z coordinate is taken from the board's transform, not from the panel being moved.
        cheatPanel.transform.localPosition = new Vector3(CheatPanelX, CheatPanelShowY, this.transform.localPosition.z);
        ExpandButton.gameObject.SetActive(false);
        ContractButton.gameObject.SetActive(true);
    }

    public void SlideOut()
    {
        GameObject cheatPanel = GetActiveCheatPanel();

        cheatPanel.transform.localPosition = new Vector3(CheatPanelX, CheatPanelHideY, this.transform.localPosition.z);
        ContractButton.gameObject.SetActive(false);
        ExpandButton.gameObject.SetActive(true);
    }

    public GameObject GetActiveCheatPanel()
    {
        // Treasure battle mode picks the treasure panel, and every other mode picks the puzzle
        // panel.
        if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Treasure)
        {
            return this.CheatButtonsTreasure.gameObject;
        }
        else
        {
            return this.CheatButtonsPuzzle.gameObject;
        }
    }

}

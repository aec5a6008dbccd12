/*
 * Selects a difficulty: every Update shows SelectedSprite only while the user's stored difficulty
 * equals ButtonDifficulty, and a pressed confirm event stores ButtonDifficulty and is consumed;
 * other events go to the base button.
 */
using UnityEngine;

public class DifficultyButton : GWButton
{
    public UISprite SelectedSprite;
    public int ButtonDifficulty = 0;

    protected override void Update()
    {
        base.Update();
        int currentDifficulty = GWGameState.Inst.UserData.Difficulty;
        SelectedSprite.gameObject.SetActive((currentDifficulty == ButtonDifficulty));
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsPressedEvent && controllerEvent.IsConfirmButton)
        {
            GWGameState.Inst.UserData.Difficulty = ButtonDifficulty;
            return true;
        }
        return base.OnControllerEvent(controllerEvent);
    }
}

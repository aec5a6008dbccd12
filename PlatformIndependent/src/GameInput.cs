using UnityEngine;

public class GameInput : MonoBehaviour
{
    /// <summary>
    /// Null when the GWMaster instance is missing.
    /// </summary>
    public static GameInput Inst => (GWMaster.Inst == null) ? null : GWMaster.Inst.GameInput;

    public GameController PrimaryController; // Used to manage Controller States
}

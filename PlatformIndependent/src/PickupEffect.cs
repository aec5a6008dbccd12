/*
 * Plays a pickup animation and sound for one pickup type. It then polls each frame and destroys
 * its own game object once the SCML effect object is gone.
 */
using UnityEngine;
using System.Collections;

public class PickupEffect : MonoBehaviour
{
    public SCMLEffect SCMLEffect;

    public enum Types
    {
        Gold,
        Soul,
        Gem,
        Key,
        TreasureMap,
        Rune,
    }

    public void Init(Types effectType, int nVariation = 0)
    {
        // Variation 0 uses the plain "Pickup" animation name; for example, 2 selects "Pickup2".
        string variation = nVariation == 0 ? string.Empty : nVariation.ToString();

        SCMLEffect.Init("Pickup" + effectType, "PuzzleEffects1", "Pickup" + variation, 1, 1, 50);
        SoundManager.Inst.PlayByPath("Sounds/FX/Pickup" + effectType);

        StartCoroutine(WatchForSCMLDestroy());
    }

    IEnumerator WatchForSCMLDestroy()
    {
        // The Unity null check becomes true once the SCML effect object has been destroyed.
        while (SCMLEffect != null)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }

        gameObject.SafeDestroy();
    }
}

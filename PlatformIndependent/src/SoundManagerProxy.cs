/*
 * Exposes SoundManager.Inst's MaxVolume through a Unity component, forwarding each get and set
 * without storing it.
 */
using UnityEngine;

public class SoundManagerProxy : MonoBehaviour
{
    public SoundManagerProxy()
    {
    }

    public float MaxVolume
    {
        get
        {
            return SoundManager.Inst.MaxVolume;
        }

        set
        {
            SoundManager.Inst.MaxVolume = value;
        }
    }
}

/*
 * Holds inspector references for a background sprite and glory and trophy holders.
 */
using UnityEngine;

public class GWPvPCardCasualOverlay : MonoBehaviour
{
    public UISprite Background;
    public GameObject GloryObjectHolder;
    public GameObject TrophyObjectHolder;
}

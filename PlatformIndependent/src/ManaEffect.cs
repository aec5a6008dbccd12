/*
 * Animates mana flying from a start point to up to a list of troop mana displays, then updates
 * each troop's display and plays fill effects when its mana arrives. Init stores the player, start
 * point, display list and gem color, then starts PlayEffect. Each pass of that coroutine first
 * finishes the entry whose trails were launched on the previous pass. It then launches one curved
 * trail per rune for the next entry and waits about as long as those trails take to fly.
 * pStartPoint is shared across passes: it ends up at the last trail's end, so every entry after
 * the first starts where the previous one landed. When no entry is left, the object waits two
 * seconds and destroys itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ManaEffect : MonoBehaviour
{
    public float Speed = 0.1f;
    public GameObject TrailEffectPrefab;
    public GameObject SCMLEffectPrefab;
    public RenderQueueModifier RQModifier;

    /// <summary>
    /// Brown gems use the "Orange" asset names; every other color uses its enum name, both for the
    /// SCML animation name and, lowercased, for the trail sprite.
    /// </summary>
    public string GemColorString => nType == GemColor.Brown ? "Orange" : nType.ToString();

    private PuzzlePlayer pPlayer;
    private Vector3 pStartPoint;
    private List<DisplayData> pManaDisplay;
    private Vector3 Position { get { return transform.localPosition; } set { transform.localPosition = value; } }
    private GemColor nType;
    private PuzzleUI PuzzleUI { get { return pPlayer.PuzzleUI; } }

    private const int PARTICLE_EFFECT_DEPTH = 150;
    public const string MANA_SPRITE_NAME_FORMAT = "ball_dot_{0}1";

    public void Init(PuzzlePlayer pPlayer, Vector3 pStartPoint, List<DisplayData> pManaDisplay, GemColor nType)
    {
        this.pPlayer = pPlayer;
        this.pStartPoint = pStartPoint;
        this.pManaDisplay = pManaDisplay;
        this.nType = nType;
        StartCoroutine(PlayEffect());
    }

    IEnumerator PlayEffect()
    {
        Position = pStartPoint;
        int nIndex = 0;
        float fSpeed = Speed;
        float fTime = fSpeed * 4;
        pStartPoint = new Vector3(Position.x, Position.y);
        while (true)
        {
            // Used as the wait when an entry has no runes; otherwise it is replaced by the flight
            // time of that entry's trails.
            float duration = 0.3f;
            // Index nIndex-1 is the entry launched on the previous pass, so its display updates
            // only after its trails have had `duration` seconds to arrive; on the first pass
            // nIndex is 0 and nothing is updated.
            if (nIndex > 0 && nIndex <= pManaDisplay.Count)
            {
                pPlayer.UpdateTroopManaDisplay(nIndex - 1);
                UIWidget widget = pManaDisplay[nIndex - 1].Troop.GetTroopCard().ManaIcon;
                SCMLEffect effect = PuzzleUI.CreateEffect(widget.gameObject);
                effect.Init("ManaTroop" + GemColorString, "PuzzleEffects1", 1.0f, 1.0f, 95);

                ParticleEffect effectPrefab = PuzzleUI.GetManaFillParticlePrefab(nType);
                if (effectPrefab)
                {
                    ParticleEffect.Create(effectPrefab, effect.transform, PARTICLE_EFFECT_DEPTH);
                }

                // Bonus entries get a second effect on the same mana icon, with a left or right
                // variant chosen by player index 0 or other.
                if (pManaDisplay[nIndex - 1].bBonus)
                {
                    effect = PuzzleUI.CreateEffect(pManaDisplay[nIndex - 1].Troop.GetTroopCard().ManaIcon.gameObject);
                    effect.Init("BonusMana", "PuzzleEffectsText", pPlayer.PlayerIndex == 0 ? "BonusManaLeft" : "BonusManaRight", 0.75f, 1.0f, 50);

                    if (PuzzleUI.ManaBonusPrefab)
                    {
                        ParticleEffect.Create(PuzzleUI.ManaBonusPrefab, effect.transform, PARTICLE_EFFECT_DEPTH);
                    }
                }
            }

            // With nIndex below Count this keeps nIndex unchanged; past the end nothing is
            // assigned, so the check below fails and the loop ends. For example, with 2 entries
            // the third pass has nIndex 2, and 2 < 2 is false, so it breaks.
            for (int i = nIndex; i < 4; i++)
            {
                if (i < pManaDisplay.Count)
                {
                    nIndex = i;
                    break;
                }
            }
            if (nIndex < pManaDisplay.Count && pManaDisplay[nIndex] != null)
            {
                int nRuneCount = pManaDisplay[nIndex].nAmount;
                for (int i = 0; i < nRuneCount; i++)
                {
                    // Only the first entry can start each rune from its own gem position; runes
                    // beyond pGemPos, and all later entries, start from pStartPoint.
                    Vector3 pStartPos = (nIndex > 0 || i >= pManaDisplay[nIndex].pGemPos.Length) ? pStartPoint : pManaDisplay[nIndex].pGemPos[i];
                    float distX = Mathf.Abs(pStartPos.x - pManaDisplay[nIndex].pPos.x);
                    float distY = Mathf.Abs(pStartPos.y - pManaDisplay[nIndex].pPos.y);
                    float distT = Mathf.Sqrt(distX * distX + distY * distY);
                    // Flight time scales with distance: 300 units at Speed 0.1 gives 0.3 s per
                    // segment. For later entries it is quartered to 0.075, then the floor below
                    // raises it to 0.1.
                    fTime = (distT / 100) * fSpeed;
                    if (nIndex > 0)
                    {
                        fTime /= 4;
                    }
                    if (fTime < 0.1f)
                    {
                        fTime = 0.1f;
                    }
                    Vector3 vCenter = new Vector3((pManaDisplay[nIndex].pPos.x + pStartPos.x) / 2, (pManaDisplay[nIndex].pPos.y + pStartPos.y) / 2);
                    Vector3 vEndPos = new Vector3(pManaDisplay[nIndex].pPos.x, pManaDisplay[nIndex].pPos.y);
                    Vector3 vVector = vEndPos - pStartPos;
                    // Crossing with +z gives a vector perpendicular to the path in the XY plane
                    // with the path's length, so fDist is a fraction of the path length.
                    Vector3 vNormal = Vector3.Cross(vVector, new Vector3(0, 0, 1));
                    // The offset is 5% to 22.5% of the path, and its sign alternates: even runes
                    // use -1 and odd runes +1, so neighboring trails bow to opposite sides.
                    float fDist = Random.Range(0.0500f, 0.2250f) * ((i % 2) * 2 - 1);
                    Vector3 vMiddle = vCenter + vNormal * fDist;
                    List<TrailEffect.TrailData> pTrailList = new List<TrailEffect.TrailData>();
                    // Three points make the trail curve through vMiddle; the first two carry the
                    // time for the segment after them, and the end point needs none.
                    pTrailList.Add(new TrailEffect.TrailData() { pPoint = pStartPos, fTime = fTime });
                    pTrailList.Add(new TrailEffect.TrailData() { pPoint = vMiddle, fTime = fTime });
                    pTrailList.Add(new TrailEffect.TrailData() { pPoint = vEndPos });
                    // Two segments of fTime each; the last rune's value sets the wait before this
                    // entry's display updates.
                    duration = fTime * 2;
                    TrailEffect te = CreateManaTrailEffect();
                    te.Init(pTrailList, string.Format(MANA_SPRITE_NAME_FORMAT, GemColorString.ToLower()), HelperFunctions.GemColorToColor(nType), 51, false);
                    if (i == nRuneCount - 1)
                    {
                        // Carries the landing point forward as the start for the next entry.
                        pStartPoint = pTrailList[pTrailList.Count - 1].pPoint;
                    }
                }
                nIndex++;
                if (fTime == 0.2f)
                {
                    fTime = 0.1f;
                }
            }
            else
            {
                break;
            }
            yield return new WaitForSeconds(duration);
        }
        yield return new WaitForSeconds(2);
        gameObject.SafeDestroy();
    }

    /// <summary>
    /// Takes a trail from the object pool, puts it under the puzzle UI, and resets its transform;
    /// TrailEffect.Init then supplies its path points.
    /// </summary>
    TrailEffect CreateManaTrailEffect()
    {
        GameObject fx = ObjectPoolController.Instantiate(TrailEffectPrefab);
        fx.transform.parent = PuzzleUI.transform;
        fx.transform.position = Vector3.zero;
        fx.transform.localScale = Vector3.one;
        fx.transform.rotation = Quaternion.identity;

        return fx.GetComponent<TrailEffect>();
    }

    /// <summary>
    /// Describes one troop's mana gain: nAmount is the number of rune trails, and pPos is their
    /// shared target. pGemPos lists per-rune source points and is used only for the first entry,
    /// and bBonus adds the bonus effect.
    /// </summary>
    public class DisplayData
    {
        public int nAmount;
        public PuzzleTroop Troop;
        public bool bBonus;
        public Vector3[] pGemPos;
        public Vector3 pPos = Vector3.zero;
    }
}

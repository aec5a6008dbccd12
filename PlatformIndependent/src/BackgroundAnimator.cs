/*
 * Cycles full-screen backgrounds through a ring of textures in an endless coroutine. Each new
 * background fades in above the last while it slowly pans and zooms, and two lore labels appear at
 * one of a fixed set of screen anchors. Init must be called first: it stores the panel whose
 * window size drives texture sizing, optionally marks backgrounds as already shown, and starts the
 * loop. On each pass the loop merges released kingdoms into the background list once, picks an
 * available background not yet shown, and takes an offset and zoom from a point of interest or at
 * random. It then loads the texture, fades and slides the labels, and waits before the next pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BackgroundAnimator : MonoBehaviour
{
    #region Enums


    /// <summary>
    /// Values index the LorePositions table of local offsets for LoreGroup, so TopMiddle through
    /// Center map to its 17 entries in order. Count (17) doubles as the "no position" marker, and
    /// Random shares that value.
    /// </summary>
    public enum LorePosition
    {
        TopMiddle = 0,      // TopMiddle
        BottomMiddle,       // BottomMiddle
        LeftMiddle,         // LeftMiddle
        RightMiddle,        // RightMiddle
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        CenterTopLeft,      // CenterTopLeft
        CenterTopRight,     // CenterTopRight
        CenterDownLeft,
        CenterDownRight,
        CenterTop,          // CenterTop
        CenterBottom,       // CenterBottom
        CenterLeft,         // CenterLeft
        CenterRight,        // CenterRight
        Center,
        Count,
        Random = Count,
    }

    #endregion


    #region Constants

    /// <summary>
    /// Bounds for the random zoom factor; with the other end at 1, a background scales between 1
    /// and a value from 1.15 to 1.35.
    /// </summary>
    public const float MIN_ZOOM = 1.15f;
    public const float MAX_ZOOM = 1.35f;

    #endregion


    #region Inspector vars

    // Lore Text
	public UILabel LoreText0;
    /// <summary>
    /// LoreText0 shows the kingdom name and LoreText1 its byline. Both get the same depth,
    /// visibility and fade timing, and they slide apart to opposite sides.
    /// </summary>
    public UILabel LoreText1;

    // Background Cycling
    public UITexture[] CycleTextures;

    // Positions
    private Vector2[] LorePositions = new Vector2[] { new Vector2(0f, 400f), new Vector2(0f, -200f), new Vector2(-400f, 0f), new Vector2(400f, 0f),
                                                        new Vector2(-400f, 400f), new Vector2(400f, 400f), new Vector2(-400f, -200f), new Vector2(400f, -200f),
                                                        new Vector2(-200f, 200f), new Vector2(200f, 200f), new Vector2(-200f, -100f), new Vector2(200f, -100f),
                                                        new Vector2(0f, 200f), new Vector2(0f, -100f), new Vector2(-200f, 0f), new Vector2(200f, 0f),
                                                        new Vector2(0f, 0f)};

    // Background Lore Text Assignments
    public Transform LoreGroup;
    /// <summary>
    /// Background entries: those set in the Inspector, plus one added at runtime for each released
    /// kingdom not yet listed. A SplashIndex of -1 means the entry uses a downloadable background
    /// texture named from FileBase; any other value selects a LoadingSplash texture.
    /// </summary>
    public List<KingdomAnimationData> KingdomAnimationData;

    #endregion

    #region State

    /// <summary>
    /// Ids shown in the current rotation, oldest first, so RemoveAt(0) drops the oldest. It is
    /// cleared once it holds as many ids as there are entries.
    /// </summary>
    protected List<int> KingdomIdsShown;
    /// <summary>
    /// Panel whose window size each pass uses to size the background.
    /// </summary>
    private UIPanel ParentPanel;

    #endregion

    #region Public Methods

    /// <summary>
    /// Enables the asset manager's texture loading override (turned off again in OnDestroy),
    /// records the panel, and starts the animation coroutine; delay, duration and fadeDuration are
    /// in seconds. Each id in backgroundsIdsShown is matched against both Id and SplashIndex of
    /// every entry. Each match pre-marks that entry as shown, so it is skipped until the rotation
    /// resets; an entry matching two ids is added twice.
    /// </summary>
    public void Init(UIPanel targetPanel, int targetDepth, bool showLoreText = true, int loreTextDepth = 1, int[] backgroundsIdsShown = null, bool forceRandomZooms = false, float delay = 0f, float duration = 10f, float fadeDuration = 1f)
    {
        GWAssetManager.Inst.AllowTextureLoadingOverride = true;
        ParentPanel = targetPanel;
        if (KingdomIdsShown == null)
        {
            KingdomIdsShown = new List<int>(KingdomAnimationData.Count);
        }

        if (backgroundsIdsShown != null && backgroundsIdsShown.Length > 0)
        {
            for (int h = 0; h < KingdomAnimationData.Count; h++)
            {
                KingdomAnimationData data = KingdomAnimationData[h];
                for (int i = 0; i < backgroundsIdsShown.Length; i++)
                {
                    if (data.Id == backgroundsIdsShown[i] || data.SplashIndex == backgroundsIdsShown[i])
                    {
                        KingdomIdsShown.Add(data.Id);
                    }
                }
            }
        }

        StartCoroutine(AnimateBackgroundsAsync(targetDepth, showLoreText, loreTextDepth, forceRandomZooms, delay, duration, fadeDuration));
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Runs until the component stops its coroutines or is destroyed. Each pass shows one
    /// background: a fade, then the reused hold, after the texture load has been yielded on.
    /// </summary>
    protected IEnumerator AnimateBackgroundsAsync(int foregroundDepth, bool showLoreText, int loreTextDepth, bool forceRandomZooms, float delay, float duration, float fadeDuration)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // Created once and reused on every pass. With the defaults, 10 - 1 * 3 gives a 7-second
        // hold after the labels start fading in.
        WaitForSeconds yieldWaitDuration = new WaitForSeconds(duration - (fadeDuration * 3f));

        // Check to make sure the Kingdom Id lists are valid.
        if (KingdomIdsShown == null)
        {
            KingdomIdsShown = new List<int>();
        }

        // Text Fade Coroutine references.
        Coroutine fadeLoreText0Coroutine = null;
        // Each reference is stopped before its label gets a new fade or move, so a new tween does
        // not run alongside an old one on the same label. The completion callbacks clear the
        // references.
        Coroutine fadeLoreText1Coroutine = null;
        Coroutine moveLoreText0Coroutine = null;
        Coroutine moveLoreText1Coroutine = null;

        // For checking to only get the list of kingdoms from the Manager once.
        bool hasGotKingdomList = false;

        // Build the data structures
        LoreText0.depth = foregroundDepth + loreTextDepth;
        LoreText1.depth = foregroundDepth + loreTextDepth;
        // The previous texture drops two below the new one, so the new texture fades in on top of
        // it; the labels sit loreTextDepth above the new texture.
        int backgroundDepth = foregroundDepth - 2;
        int kingdomId = 0;
        // Count means no lore position has been used yet, so the first pass accepts any position a
        // point of interest offers.
        LorePosition currentLoreIndex = LorePosition.Count;
        int currentIndex = 0;
        // Starting prevIndex at the last slot makes the ring wrap. With three textures, pass one
        // draws 0 over 2, pass two draws 1 over 0, and so on.
        int prevIndex = CycleTextures.Length - 1;
        LoreText0.gameObject.SetActive(showLoreText);
        LoreText1.gameObject.SetActive(showLoreText);
        // Labels start invisible, so the first pass's fade-out changes nothing visible before the
        // first text appears.
        LoreText0.alpha = 0f;
        LoreText1.alpha = 0f;
        Vector2 backgroundMovement = Vector2.zero;
        // For checking if previous kingdom was a video kingdom.
        KingdomAnimationData previousKingdomAnimationData = null;

        while (true)
        {
            KingdomAnimationData kingdomShowData = null;
            int kingdomsAvailableToShowCount = 0;

            // The released-kingdom list is merged once, on the first pass where the manager has
            // kingdom data. Until then only the existing entries are candidates.
            if (!hasGotKingdomList && GWGameState.Inst.KingdomDataMgr != null && GWGameState.Inst.KingdomDataMgr.KingdomData != null && GWGameState.Inst.KingdomDataMgr.KingdomData.Length > 0)
            {
                // Get the list of kingdoms and add in and new ones we don't know about from the server.
                List<KingdomData> currentKingdoms = GWGameState.Inst.KingdomDataMgr.GetReleasedKingdoms();
                for (int i = 0; i < currentKingdoms.Count; i++)
                {
                    bool previouslyAdded = false;
                    for (int j = 0; j < KingdomAnimationData.Count; j++)
                    {
                        // If we've created background data for this kingdom allready, skip it.
                        if (currentKingdoms[i].Id == KingdomAnimationData[j].Id)
                        {
                            previouslyAdded = true;
                            break;
                        }
                    }

                    if (previouslyAdded)
                    {
                        continue;
                    }

                    // New entries carry only Id and FileBase; every other field keeps the default
                    // that KingdomAnimationData gives it.
                    KingdomAnimationData animData = new KingdomAnimationData();
                    animData.Id = currentKingdoms[i].Id;
                    animData.FileBase = currentKingdoms[i].FileBase;
                    KingdomAnimationData.Add(animData);
                }

                hasGotKingdomList = true;
            }

            // Build out the list of kingdoms available to show incase some are not downloaded.
            for (int i = 0; i < KingdomAnimationData.Count; i++)
            {
                // Splash entries always count as available; background entries count only when
                // their asset bundle needs no download. The count is rebuilt every pass, so
                // downloads that finish are picked up.
                if (KingdomAnimationData[i].SplashIndex != -1 ||
                    !GWAssetManager.Inst.AssetNeedsDownloading(GWAssetManager.Inst.GetAssetBundleNameForAsset(HelperFunctions.GetBackgroundTextureFilePath(KingdomAnimationData[i].FileBase))))
                {
                    ++kingdomsAvailableToShowCount;
                }
            }

            // Clear the list of kingdoms shown once all have been displayed.
            if (KingdomIdsShown.Count >= KingdomAnimationData.Count)
            {
                // Starts a new rotation once every entry's id is in the list.
                KingdomIdsShown.Clear();
            }

            // The scan starts at a random entry and wraps: with 5 entries and a start of 3, it
            // checks 3, 4, 0, 1, 2. If every entry is skipped, the last one examined is still
            // used.
            int checkKingdomToShowIndex = Random.Range(0, KingdomAnimationData.Count);
            for (int i = 0; i < KingdomAnimationData.Count; i++)
            {
                kingdomShowData = KingdomAnimationData[(checkKingdomToShowIndex + i) % KingdomAnimationData.Count];

                // If we've shown this kingdom, dont' show it again.
                if (KingdomIdsShown.Contains(kingdomShowData.Id))
                {
                    continue;
                }

                if (kingdomShowData.SplashIndex == -1)
                {
                    // If the kingdom assets have not been downloaded , dont' show this kingdom in the cycle.
                    if (GWAssetManager.Inst.AssetNeedsDownloading(GWAssetManager.Inst.GetAssetBundleNameForAsset(HelperFunctions.GetBackgroundTextureFilePath(kingdomShowData.FileBase))))
                    {
                        // If we've shown at least 1 kingdom but are at the end - remove the first one.
                        if (KingdomIdsShown.Count > 0 && kingdomsAvailableToShowCount <= KingdomIdsShown.Count)
                        {
                            KingdomIdsShown.RemoveAt(0);
                        }

                        continue;
                    }
                }
                else
                {
                    // If we've shown at all the kingdoms, remove the first one and move on.
                    if (KingdomIdsShown.Count >= kingdomsAvailableToShowCount)
                    {
                        if (KingdomIdsShown.Count > 0)
                        {
                            KingdomIdsShown.RemoveAt(0);
                        }

                        continue;
                    }

                    // Do not show the same splash index twice in a row.
                    if (previousKingdomAnimationData != null && previousKingdomAnimationData.SplashIndex == kingdomShowData.SplashIndex)
                    {
                        continue;
                    } 
                }
                break;
            }

            kingdomId = kingdomShowData.Id;
            string kingdomFileBase = kingdomShowData.FileBase;
            KingdomIdsShown.Add(kingdomId);
            KingdomAnimationData.PointOfInterest[] kingdomShowPoints = kingdomShowData.PointsOfInterest;

            // Set some default values
            LorePosition foundLorePosition = LorePosition.Count;
            float xValue = 0f;
            float yValue = 0f;
            // Points of interest are used unless forceRandomZooms is set. Otherwise the pan offset
            // is random on each axis within ±100.
            if (!forceRandomZooms && kingdomShowPoints != null && kingdomShowPoints.Length > 0)
            {
                  // Find a point we havent' seen before.
                int shownIndex = Random.Range(0, kingdomShowPoints.Length);
                // Takes the first non-null point, searching from a random start, whose lore
                // position differs from the current one. If none qualifies, the random start is
                // kept; if that point is null, the offset stays 0 and no lore position is found.
                for (int i = 0; i < kingdomShowPoints.Length; ++i)
                {
                    // Wrap around index
                    int newIndex = (shownIndex + i) % kingdomShowPoints.Length;
                    if (kingdomShowPoints[newIndex] != null && kingdomShowPoints[newIndex].LorePosition != currentLoreIndex)
                    {
                        shownIndex = newIndex;
                        break;
                    }
                }

                if (kingdomShowPoints[shownIndex] != null)
                {
                    Vector2 pointCoordinates = kingdomShowPoints[shownIndex].Coordinates;
                    foundLorePosition = kingdomShowPoints[shownIndex].LorePosition;
                    xValue = pointCoordinates.x;
                    yValue = pointCoordinates.y;
                }
            }
            else
            {
                xValue = Random.Range(-100f, 100f);
                yValue = Random.Range(-100f, 100f);
            }

            // Float Random.Range includes both ends, so the zoom lands between 1.15 and 1.35.
            float targetScaleAmount = Random.Range(MIN_ZOOM, MAX_ZOOM);
            float currentScaleAmount = 1f;
            // 1/3 of the time zoom in first.
            if (Random.value < 0.33f)
            {
                currentScaleAmount = targetScaleAmount;
                targetScaleAmount = 1f;
                xValue *= -1f;
                yValue *= -1f;
            }

            // Setup for current and previous background changes.
            UITexture CurrentTexture = CycleTextures[currentIndex];
            UITexture PreviousTexture = CycleTextures[prevIndex];

            // Adjust the structures.
            Vector2 viewSize = ParentPanel.GetWindowSize();

            float xAvailableOffsetAmount = 0f;
            float yAvailableOffsetAmount = 0f;
            float absXValue = Mathf.Abs(xValue);
            float absYValue = Mathf.Abs(yValue);
            // Sizes the texture along the axis that needs the most stretching to cover the view
            // plus the pan distance. For example, a 1920x1080 view, an offset of (60, -40) and a
            // 2048x1024 texture give 1980/2048 ≈ 0.97 and 1120/1024 ≈ 1.09. Height is therefore
            // set to 1120, with the aspect setting based on height.
            float xDifference = (viewSize.x + absXValue) / CurrentTexture.width;
            float yDifference = (viewSize.y + absYValue) / CurrentTexture.height;
            if (xDifference > yDifference)
            {
                CurrentTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
                CurrentTexture.width = Mathf.RoundToInt(viewSize.x + absXValue);
                // The spare margin on the other axis is half of whatever that side exceeds the
                // view plus the pan.
                yAvailableOffsetAmount = (CurrentTexture.height - (viewSize.y + absYValue)) * 0.5f;
            }
            else
            {
                CurrentTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                CurrentTexture.height = Mathf.RoundToInt(viewSize.y + absYValue);
                xAvailableOffsetAmount = (CurrentTexture.width - (viewSize.x + absXValue)) * 0.5f;
            }
            // Starts the texture half the pan back from center, plus a random shift of up to the
            // spare margin in the pan's direction, so the crop varies between passes. The full
            // offset is then handed to MoveTransform.
            CurrentTexture.cachedTransform.localPosition = new Vector3(((xValue * -0.5f) + Random.Range(0f, (xAvailableOffsetAmount * Mathf.Sign(xValue)))), ((yValue * -0.5f) + Random.Range(0f, (yAvailableOffsetAmount * Mathf.Sign(yValue)))));
            backgroundMovement.x = xValue;
            backgroundMovement.y = yValue;
            CurrentTexture.cachedTransform.localScale = new Vector3(currentScaleAmount, currentScaleAmount, 1f);
            // Alpha 0 before loading, so the new texture appears only through the fade.
            CurrentTexture.alpha = 0f;
            CurrentTexture.depth = foregroundDepth;
            PreviousTexture.depth = backgroundDepth;
            // Splash entries load from the LoadingSplash folder by index; all others use the
            // background path built from FileBase.
            if (kingdomShowData.SplashIndex != -1)
            {
                string fileBase = string.Format("LoadingSplash{0}", kingdomShowData.SplashIndex);
                yield return CurrentTexture.SetTextureName(string.Format("Graphics/3/LoadingSplash/{0}.png", fileBase), fileBase, false, false);
            }
            else
            {
                yield return CurrentTexture.SetTextureName(HelperFunctions.GetBackgroundTextureFilePath(kingdomFileBase), kingdomFileBase, false, false);
            }
            // The fade-in takes fadeDuration, while the pan and zoom span duration - fadeDuration.
            HelperFunctions.FadeWidget(CurrentTexture, CurrentTexture.alpha, 1f, fadeDuration, -1f, null, null, this);
            HelperFunctions.MoveTransform(CurrentTexture.cachedTransform, backgroundMovement, duration - fadeDuration, -1f, iTween.EaseType.linear, this);
            HelperFunctions.ScaleTransform(CurrentTexture.cachedTransform, targetScaleAmount, duration - fadeDuration, -1f, iTween.EaseType.linear, this);
            // The old labels fade out while the new background fades in.
            StopPassedInCoroutine(fadeLoreText0Coroutine);
            fadeLoreText0Coroutine = HelperFunctions.FadeWidget(LoreText0, LoreText0.alpha, 0f, fadeDuration, -1f, null, () => { fadeLoreText0Coroutine = null; }, this);
            StopPassedInCoroutine(fadeLoreText1Coroutine);
            fadeLoreText1Coroutine = HelperFunctions.FadeWidget(LoreText1, LoreText1.alpha, 0f, fadeDuration, -1f, null, () => { fadeLoreText1Coroutine = null; }, this);

            // If the point we're going to has a notable lore position, use it, otherwise, pick a random one
            if (currentLoreIndex != foundLorePosition && foundLorePosition != LorePosition.Count)
            {
                currentLoreIndex = foundLorePosition;
            }
            else
            {
                LorePosition shownIndex = currentLoreIndex;
                // Make sure we don't repeat the previous choice.
                for (int i = 0; i < LorePositions.Length; ++i)
                {
                    currentLoreIndex = (LorePosition)Random.Range(0, LorePositions.Length);
                    if (currentLoreIndex != shownIndex)
                    {
                        break;
                    }
                }
            }

            // Waits for LoreText0's fade-out so its text changes only while hidden. If the fade
            // already ended, its callback has set the reference to null, and this waits one frame.
            yield return fadeLoreText0Coroutine;
            // Without custom text, keys are built from the id: kingdom 7 with an empty CustomText0
            // gets [7_NAME] and [7_BYLINE].
            if (string.IsNullOrEmpty(kingdomShowData.CustomText0))
            {
                LoreText0.TextId(string.Format("[{0}_NAME]", kingdomId));
            }
            else
            {
                LoreText0.TextId(kingdomShowData.CustomText0);
            }

            if (string.IsNullOrEmpty(kingdomShowData.CustomText0))
            {
                LoreText1.TextId(string.Format("[{0}_BYLINE]", kingdomId));
            }
            else
            {
                LoreText1.TextId(kingdomShowData.CustomText1);
            }
			

            // Flip flop left and right sides.
            float text0PosX = -200f;
            float text1PosX = 200f;
            // Half the time LoreText0 is left-aligned and drifts to x = -200 while LoreText1 is
            // right-aligned and drifts to +200; otherwise the sides swap.
            if (Random.value < 0.5f)
            {
                LoreText0.alignment = NGUIText.Alignment.Left;
                LoreText1.alignment = NGUIText.Alignment.Right;
            }
            else
            {
                LoreText0.alignment = NGUIText.Alignment.Right;
                LoreText1.alignment = NGUIText.Alignment.Left;
                text0PosX = 200f;
                text1PosX = -200f;
            }

            // Set the Lore position, and center it with the text.
            LoreGroup.localPosition = LorePositions[Mathf.Clamp((int)currentLoreIndex, 0, LorePositions.Length)];
            LoreText0.cachedTransform.localPosition = new Vector3(0f, LoreText0.cachedTransform.localPosition.y);
            LoreText1.cachedTransform.localPosition = new Vector3(0f, LoreText1.cachedTransform.localPosition.y);
            // Popup the text;
            StopPassedInCoroutine(fadeLoreText0Coroutine);
            // Labels fade in over fadeDuration but slide over the full duration, so they are still
            // moving when the next pass starts fading them out.
            fadeLoreText0Coroutine = HelperFunctions.FadeWidget(LoreText0, LoreText0.alpha, 1f, fadeDuration, -1f, null, () => { fadeLoreText0Coroutine = null; }, this);
            StopPassedInCoroutine(moveLoreText0Coroutine);
            moveLoreText0Coroutine = HelperFunctions.MoveTransform(LoreText0.cachedTransform, new Vector3(text0PosX, 0f, 0f), duration, -1f, iTween.EaseType.linear, this, null, () => { moveLoreText0Coroutine = null; });
            StopPassedInCoroutine(fadeLoreText1Coroutine);
            fadeLoreText1Coroutine = HelperFunctions.FadeWidget(LoreText1, LoreText1.alpha, 1f, fadeDuration, -1f, null, () => { fadeLoreText1Coroutine = null; }, this);
            StopPassedInCoroutine(moveLoreText1Coroutine);
            moveLoreText1Coroutine = HelperFunctions.MoveTransform(LoreText1.cachedTransform, new Vector3(text1PosX, 0f, 0f), duration, -1f, iTween.EaseType.linear, this, null, () => { moveLoreText1Coroutine = null; });

            yield return yieldWaitDuration;

            // The previous entry is remembered so the next pass can avoid its splash index. The
            // ring then advances so the next background loads into the next texture.
            previousKingdomAnimationData = kingdomShowData;
            prevIndex = currentIndex;
            currentIndex = (currentIndex + 1) % CycleTextures.Length;

        }
    }

    /// <summary>
    /// Stops the given coroutine if there is one; each caller assigns the replacement to its own
    /// reference.
    /// </summary>
    protected void StopPassedInCoroutine(Coroutine coroutine)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
    }

    #endregion

    #region Private MonoBehavior Methods

    /// <summary>
    /// Turns off the loading override that Init enabled, if the asset manager still exists.
    /// </summary>
    private void OnDestroy()
    {
        if (GWAssetManager.Inst != null)
        {
            GWAssetManager.Inst.AllowTextureLoadingOverride = false;
        }
    }

    #endregion

}

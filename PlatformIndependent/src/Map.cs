/*
 * Holds one world map's scene references and turns kingdom grid coordinates and camera positions
 * into positions on that map. Init starts texture loading on every non-null
 * AssetBundleTextureToMaterial in MapMaterials. InitKingdomLocations creates a child transform for
 * each kingdom whose MapIndex matches MapType. IsInitialized is true only after both have set
 * their flags. InitKingdomLocations caches the corner and zoom-bound positions that
 * GetLocationFromGridLocation and GetZoomPositionWithinBounds read, so it must run before those
 * are used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Map : MonoBehaviour
{
    /// <summary>
    /// Aspect ratios at which the TwoOne and FourThree transition bounds apply exactly;
    /// GetZoomPositionWithinBounds blends the bounds between them.
    /// </summary>
    public const float TWO_ONE_RATIO = 2.05555556f;
    public const float FOUR_THREE_RATIO = 1.33333334f;

    public BoxCollider MapArea;
    public WorldMapManager.MapType MapType;
    public Transform MapTransitionBoundsMaxFourThree;
    public Transform MapTransitionBoundsMinFourThree;
    public Transform MapTransitionBoundsMaxTwoOne;
    public Transform MapTransitionBoundsMinTwoOne;
    public Transform[] MapPortalLocations;
    public Water MapWater;
    public AssetBundleTextureToMaterial[] MapMaterials;

    protected Vector3 startKingdomLocation;
    protected Vector3 endKingdomLocation;
    /// <summary>
    /// Kingdom Id to the child transform created for it; it is rebuilt on each InitKingdomLocations
    /// call that gets a non-null array.
    /// </summary>
    public Dictionary<int, Transform> MapNodeTransforms = new Dictionary<int, Transform>(0);

    private Vector3 maxPositionTwoOne;
    private Vector3 minPositionTwoOne;
    private Vector3 maxPositionFourThree;
    private Vector3 minPositionFourThree;

    #region Initializations
    public bool IsInitialized
    {
        get
        {
            return IsTexturesInitialized && IsLocationsInitialized;
        }
    }
    public bool IsTexturesInitialized { get; protected set; }
    public bool IsLocationsInitialized { get; protected set; }

    public Coroutine Init()
    {
        return GWGameState.Inst.StartCoroutine(InitAsync());
    }

    /// <summary>
    /// With MapMaterials null the coroutine ends at once, and IsTexturesInitialized is never set.
    /// </summary>
    protected IEnumerator InitAsync()
    {
        if(MapMaterials == null ) {
            yield break;
        }

        List<Coroutine> runningCoroutines = new List<Coroutine>(MapMaterials.Length);
        for( int i = 0; i < MapMaterials.Length; i++ ) {
            if( MapMaterials[i] == null ) {
                continue;
            }

            runningCoroutines.Add(MapMaterials[i].InitTextures(MapType));
        }

        // Waits on the materials in order; they load concurrently, so the total wait is set by the
        // slowest one.
        for( int i = 0; i < runningCoroutines.Count; i++ ) {
            yield return runningCoroutines[i];
        }

        IsTexturesInitialized = true;
    }

    public void InitKingdomLocations(KingdomData[] kingdomDataArray)
    {
        // Get Map Id and its boundaries
        int mapTypeInt = (int)MapType;
        // Cached here because GetZoomPositionWithinBounds reads these copies, not the transforms.
        maxPositionTwoOne = MapTransitionBoundsMaxTwoOne.position;
        minPositionTwoOne = MapTransitionBoundsMinTwoOne.position;
        maxPositionFourThree = MapTransitionBoundsMaxFourThree.position;
        minPositionFourThree = MapTransitionBoundsMinFourThree.position;

        // Init the start and end kingdom location boundaries
        Vector3 currentSize = MapArea.size;
        // Top-left and bottom-right corners in the local space of MapArea; a size of (100, y, 80)
        // gives (-50, 0, 40) and (50, 0, -40).
        startKingdomLocation = new Vector3(currentSize.x * -0.5f, 0f, currentSize.z * +0.5f);
        endKingdomLocation = new Vector3(currentSize.x * +0.5f, 0f, currentSize.z * -0.5f);

        // Bounds and corners are already set, but IsLocationsInitialized stays false when no array
        // is given.
        if (kingdomDataArray == null)
        {
            return;
        }

        Transform currentTransform = MapArea.transform;
        MapNodeTransforms = new Dictionary<int, Transform>(kingdomDataArray.Length);
        for(int i = 0; i < kingdomDataArray.Length; i++ ) {
            KingdomData currentKingdom = kingdomDataArray[i];

            // Kingdoms belonging to other maps are skipped, matched by comparing MapIndex with the
            // integer value of MapType.
            if( currentKingdom == null || currentKingdom.MapIndex != mapTypeInt )
                continue;

            Vector3 location = GetLocationFromGridLocation(currentKingdom.XPos, currentKingdom.YPos);
            int idInt = currentKingdom.Id;
            string kingdomId = idInt.ToString();
            // The GameObject is named after the kingdom Id and placed in MapArea's local space.
            GameObject newGameObject = new GameObject(kingdomId);

            Transform newTransform = newGameObject.transform;
            newTransform.parent = currentTransform;
            newTransform.transform.localPosition = location;
            newTransform.localRotation = Quaternion.identity;
            newTransform.localScale = Vector3.one;

            // A repeated Id replaces the stored transform; the earlier GameObject remains a child
            // of MapArea.
            if(!MapNodeTransforms.ContainsKey(idInt) ) {
                MapNodeTransforms.Add(idInt, newTransform);
            }
            else {
                MapNodeTransforms[idInt] = newTransform;
            }
        }

        IsLocationsInitialized = true;
    }
    #endregion

    /// <summary>
    /// Returns null for ids with no transform, including every id before InitKingdomLocations has
    /// run.
    /// </summary>
    public Transform GetMapKingdomTransform(int id)
    {
        if( !MapNodeTransforms.ContainsKey(id) )
            return null;

        return MapNodeTransforms[id];
    }

    protected Vector3 GetLocationFromGridLocation(float x, float y)
    {
        // Grid coordinates span 0 to 2048; Mathf.Lerp clamps, so with a map 100 wide, x = 1024
        // gives 0.5 and local x = 0, and x = 4096 stays at the edge, 50.
        float nodeXPos = x / 2048f;
        float nodeYPos = y / 2048f;
        float posX = Mathf.Lerp(startKingdomLocation.x, endKingdomLocation.x, nodeXPos);
        float posZ = Mathf.Lerp(startKingdomLocation.z, endKingdomLocation.z, nodeYPos);

        return new Vector3(posX, 0f, posZ);
    }

    public Vector3 GetZoomPositionWithinBounds(Transform checkObject, float aspectRatio)
    {
        if(checkObject == null) {
            return Vector3.zero;
        }

        return GetZoomPositionWithinBounds(checkObject.position, aspectRatio);
    }

    public Vector3 GetZoomPositionWithinBounds(Vector3 worldPosition, float aspectRatio)
    {
        // A 16:9 screen gives (1.7778 − 1.3333) / (2.0556 − 1.3333) ≈ 0.615; Vector3.Lerp clamps
        // this to 0..1, so ratios outside the range use the nearest set of bounds.
        float aspectLerp = (aspectRatio - FOUR_THREE_RATIO) / (TWO_ONE_RATIO - FOUR_THREE_RATIO);
        Vector3 maxBounds = Vector3.Lerp(maxPositionFourThree, maxPositionTwoOne, aspectLerp);
        Vector3 minBounds = Vector3.Lerp(minPositionFourThree, minPositionTwoOne, aspectLerp);
        Vector3 checkPosition = worldPosition;
       
        // Each axis is clamped on its own, so min must not exceed max on any axis.
        checkPosition.x = Mathf.Clamp(checkPosition.x, minBounds.x, maxBounds.x);
        checkPosition.y = Mathf.Clamp(checkPosition.y, minBounds.y, maxBounds.y);
        checkPosition.z = Mathf.Clamp(checkPosition.z, minBounds.z, maxBounds.z);

        return checkPosition;
    }

    public Transform GetClosestPortalEnterance(Transform checkObject)
    {
        if(checkObject == null ) {
            return null;
        }

        return GetClosestPortalEnterance(checkObject.position);
    }

    public Transform GetClosestPortalEnterance(Vector3 checkWorldPosition)
    {
        // An empty array also returns null, since no portal beats float.MaxValue.
        if( MapPortalLocations == null )
            return null;

        float minDistance = float.MaxValue;
        Transform minPortal = null;
        for( int i = 0; i < MapPortalLocations.Length; i++ ) {
            Vector3 localPosition = MapPortalLocations[i].position;
            // Squared distance gives the same order as true distance without a square root.
            float checkMag = (localPosition - checkWorldPosition).sqrMagnitude;

            // Strict less-than keeps the first portal found when two are equally near.
            if( checkMag < minDistance ) {
                minDistance = checkMag;
                minPortal = MapPortalLocations[i];
            }
        }

        return minPortal;
    }

    /// <summary>
    /// Does nothing when no Water is assigned; otherwise it overwrites both settings on the
    /// assigned Water.
    /// </summary>
    public void UpdateMapWaterVariables(Water.WaterMode newMode, int resolutionSize)
    {
        if( MapWater == null ){
            return;
        }

        MapWater.textureSize = resolutionSize;
        MapWater.waterMode = newMode;
    }
}

/*
 * Preloads the troop collection menu as a loading step. LoadAsync waits for the initial assets and
 * initialises the troop, pet and room card pools in turn. It then instantiates the menu under the
 * troop card panel and initialises it. While the menu populates, its progress is copied into
 * LoadingProgress every frame. Finally the menu is handed to GWMenuSuperSystem and deactivated.
 * Start publishes the instance through Inst.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GWTroopCardLoader : GWLoader
{
    public static GWTroopCardLoader Inst { get; private set; }

    public TroopCollectionMenu TroopsMenuPrefab;

    private TroopCollectionMenu TroopsMenu;

    private void Start()
    {
        Inst = this;
    }

    protected override IEnumerator LoadAsync()
    {
        yield return StartCoroutine(PreloadTroopsMenu());
    }

    private IEnumerator PreloadTroopsMenu()
    {
        while (!GWAssetManager.Inst.InitialAssetsLoaded)
        {
            yield return null;
        }

        yield return TroopCardMgr.InitialisePools();
        yield return PetCardMgr.InitialisePools();
        yield return RoomCardMgr.InitialisePools();

        GameObject go = Object.Instantiate(TroopsMenuPrefab.gameObject);
        go.transform.parent = GWMenuSuperSystem.Inst.TroopCardPanel.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.transform.localRotation = Quaternion.identity;

        TroopsMenu = go.GetComponent<TroopCollectionMenu>();
        TroopsMenu.Init(null);

        // PopulationStarted is checked because Populating alone may still be false before
        // population begins, which would end the wait at once.
        while (!TroopsMenu.PopulationStarted || TroopsMenu.Populating)
        {
            LoadingProgress = TroopsMenu.PopulationProgress;
            yield return HelperFunctions.waitForEndOfFrame;
        }

        LoadingProgress = 1f;

        GWMenuSuperSystem.Inst.TroopsMenu = TroopsMenu;
        TroopsMenu.gameObject.SetActive(false);
    }
}

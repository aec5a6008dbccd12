/*
 * Owns the full-screen kingdom backdrop and a background avatar. Start registers the instance with
 * GWMenuSuperSystem, which is where the static Inst reads it from, and caches the texture's panel.
 * It then waits for world and user data before showing the player's kingdom. SetKingdom loads a
 * backdrop, by kingdom data or by file name, through a coroutine on the game state. The panel's
 * render queue can be changed for a set time, and the avatar can be scaled to the window shape.
 * Methods that read the panel need Start to have run first.
 */
using System.Collections;
using UnityEngine;

public class KingdomBackdrop : MonoBehaviour {
    public UITexture BackdropTexture;
    public Texture2D DefaultTexture;
    public GWMenu KingdomBackgroundMenu;
    public GameObject AvatarHolder;
    public Avatar BackgroundAvatar;
    public float AvatarScale;
    public Vector3 AvatarLocalPos;

    private UIPanel thisPanel;
    private Coroutine settingRenderQueue;

    void Awake() {
        // The field is overwritten with the instance returned here, which starts hidden until
        // something activates it.
        BackgroundAvatar = AvatarHolder.InstantiateChild<Avatar>(BackgroundAvatar);
        BackgroundAvatar.transform.localPosition = AvatarLocalPos;
        BackgroundAvatar.transform.rotation = Quaternion.identity;
        BackgroundAvatar.gameObject.SetActive(false);
    }

	void Start () {
        GWMenuSuperSystem.Inst.KingdomBackdrop = this;
        thisPanel = BackdropTexture.panel;          //cache the UIPanel component
        GWGameState.Inst.StartCoroutine(SetFirstKingdomAsync());

        Vector3 pos = BackgroundAvatar.transform.localPosition;
        BackgroundAvatar.Init(BackgroundAvatar.transform.parent, pos.x, pos.y, AvatarScale);
	}

    IEnumerator SetFirstKingdomAsync() {
        while ((GWGameState.Inst.WorldLoader.Loaded == false) || GWGameState.Inst.WorldData == null || GWGameState.Inst.WorldData.Kingdoms == null || GWGameState.Inst.UserData == null) {
            yield return null;
        }
        KingdomData kingdom = GWGameState.Inst.UserData.GetKingdomData();
        if (kingdom == null) {
            // Falls back to the first kingdom in the world data when the player has none.
            kingdom = GWGameState.Inst.WorldData.Kingdoms[0];
        }
        SetKingdom(kingdom);
    }

    public static KingdomBackdrop Inst {
        get { return GWMenuSuperSystem.Inst == null ? null : GWMenuSuperSystem.Inst.KingdomBackdrop; }
    }

    public KingdomData Kingdom {
        get; private set;
    }

    public void SetKingdom(KingdomData kingdom) {
        // Setting the same kingdom again does nothing, and the this==null check stops calls on a
        // destroyed component.
        if(Kingdom == kingdom || this==null) {
            return;
        }

        Kingdom = kingdom;

        if(kingdom == null) {
            BackdropTexture.mainTexture = null;
            BackdropTexture.color = Color.black;
            return;
        }

        GWGameState.Inst.StartCoroutine(LoadKingdomBackdrop(kingdom.FileBase));
    }

    public void SetKingdom(string kingdom) {
        // Clearing Kingdom makes the next SetKingdom call with kingdom data load even if that
        // kingdom matches the earlier one.
        Kingdom = null;
        GWGameState.Inst.StartCoroutine(LoadKingdomBackdrop(kingdom));
    }

    public void ScreenShake(GWMenu.ShakeAmount shakeAmount, float fDelay = 0f) {
        KingdomBackgroundMenu.ScreenShake(shakeAmount, fDelay);
    }

    private IEnumerator LoadKingdomBackdrop(string kingdomName) {
        if(GWGameState.Inst.BattleMode == GWGameState.BattleModes.Dungeon) {
            kingdomName = "Dungeon";
        }

        //apply the window aspect ratio.
        Vector2 viewSize = thisPanel.GetWindowSize();
        float windowAspect = viewSize.x / viewSize.y;
        // For example, 1920x1080 gives 1.78 and sizes by width, while 1024x768 gives 1.33 and
        // sizes by height.
        if(windowAspect >= 1.58f) {        //at or above this ratio the background image is sized by width.
            BackdropTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
        }else	{
            BackdropTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
        }

        yield return HelperFunctions.SetTextureAndCalculateUVs(BackdropTexture, HelperFunctions.GetBackgroundTextureFilePath(kingdomName), kingdomName);

        // A failed load that leaves no texture shows plain black.
        BackdropTexture.color = BackdropTexture.mainTexture == null ? Color.black : Color.white;
    }

    public int RenderQueue {
        get {
            return thisPanel != null ? thisPanel.startingRenderQueue : 0;
        }
        set {
            if(thisPanel != null) {
                thisPanel.startingRenderQueue = value;
            }
        }
    }

    public Coroutine SetRenderQueueForTime(int newRenderIndex, float duration = 0.5f) {
        // Only one timed change runs at a time, so a new request stops the pending one first.
        if(settingRenderQueue != null) {
            GWGameState.Inst.StopCoroutine(settingRenderQueue);
            settingRenderQueue = null;
        }
        settingRenderQueue = GWGameState.Inst.StartCoroutine(SetRendererQueueForTimeCoroutine(newRenderIndex, duration));
        return settingRenderQueue;
    }

    private IEnumerator SetRendererQueueForTimeCoroutine(int newRenderQueue, float duration) {
        int startingRenderQueue = RenderQueue;
        RenderQueue = newRenderQueue;
        yield return new WaitForSeconds(duration);
        RenderQueue = startingRenderQueue;
        settingRenderQueue = null;
    }

    public void ScaleAvatarToAspectRatio() {
        Vector2 viewSize = thisPanel.GetWindowSize();
        float windowAspect = viewSize.x / viewSize.y;
        // Example: a 1024x768 window has aspect 1.333, so scale is 1.777 / 1.333 = 1.333. Then
        // 1622 x 1.333 is about 2162, which is wider than 1024, so scale becomes 1024 / 1622,
        // about 0.63.
        if(windowAspect < 1.777f) {
            float scale = 1.777f / windowAspect;
            float averageCameraWidth = 1622f;       //largest camera width;
            float projectedCameraWidth = averageCameraWidth * scale;
            if(projectedCameraWidth > viewSize.x) {
                scale = viewSize.x / averageCameraWidth;
            }

            //scale up to account for wide aspect ratios.
            AvatarHolder.transform.localScale = new Vector3(scale, scale, scale);
        } else {
            AvatarHolder.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }
}

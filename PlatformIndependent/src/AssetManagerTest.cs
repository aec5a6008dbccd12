/*
 * Drives an on-screen debug menu for inspecting assets with a game controller. Each frame, Update
 * dispatches on Mode to one of four page handlers. Each handler reads the D-pad and South button,
 * rebuilds the text of Label and, on the first three pages, acts on the highlighted row. Every
 * page keeps its own row cursor that Up/Down cycles, and Left/Right on row 0 switches page through
 * IncMode/DecMode. The bundle page can load the resources bundle, the texture page passes a chosen
 * path or atlas sprite name to TargetTexture, and the sound page starts a coroutine that loads and
 * then plays the chosen clip.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetManagerTest : MonoBehaviour
{
    #region Variables [[[
    /// <summary>
    /// The pages in the order Left/Right visits them; Count is not a page but the number of pages,
    /// used as the modulus when Mode wraps.
    /// </summary>
    public enum eMode
    {
        Bundles,
        Textures,
        Sounds,
        Musics,
        Count,
    }
    public eMode Mode;
    public GWAssetManager Mgr;

    /// <summary>
    /// Each page has a cursor (cur*SubCat) for the highlighted row and a row count (num*SubCat)
    /// that the cursor wraps at; the highlighted row is drawn with a leading "* ".
    /// </summary>
    private int curBundleSubCat;
    private int numBundleSubCat = 2;

    private int curTextureSubCat;
    private int numTextureSubCat = 4;
    /// <summary>
    /// Index into the texture manager's entries; Left/Right may push it one past either end, and
    /// the next call wraps it back into range.
    /// </summary>
    private int currentTexture;

    private int currentAtlasIdx = -1; // -1 means showing all

    private int curSoundSubCat;
    private int numSoundSubCat = 4;
    private int curSound;

    /// <summary>
    /// The music page never moves this cursor, so it stays 0 and Left/Right on that page always
    /// switches page.
    /// </summary>
    private int curMusicSubCat;
    #endregion ]]]

    void Update()
    {
        switch (Mode)
        {
        case eMode.Bundles: Update_Bundles(); break;
        case eMode.Textures: Update_Textures(); break;
        case eMode.Sounds: Update_Sounds(); break;
        case eMode.Musics: Update_Musics(); break;
        }
    }

    /// <summary>
    /// Steps to the next page, wrapping from Musics (3) to (3+1)%4 = 0, which is Bundles.
    /// </summary>
    void IncMode()
    {
        var curMode = (int)Mode;
        Mode = (eMode)((curMode + 1) % (int)eMode.Count);
    }

    /// <summary>
    /// Count is added before subtracting so the left operand stays non-negative: from Bundles (0),
    /// (4+0-1)%4 = 3 gives Musics, whereas C#'s % on -1 would give -1.
    /// </summary>
    void DecMode()
    {
        var curMode = (int)Mode;
        Mode = (eMode)(((int)eMode.Count + curMode - 1) % (int)eMode.Count);
    }

    /// <summary>
    /// True only when the primary controller's PressedButton equals the given button.
    /// </summary>
    bool IsPressed(GameController.Buttons button)
    {
        return GameInput.Inst.PrimaryController.PressedButton == button;
    }

    /// <summary>
    /// Text target that the page handler running this frame rewrites.
    /// </summary>
    public UILabel Label;

    #region Update_Bundles [[[
    void Update_Bundles()
    {
        var pressedLeft = IsPressed(GameController.Buttons.DPadLeft);
        var pressedRight = IsPressed(GameController.Buttons.DPadRight);
        var pressedCrossUp = IsPressed(GameController.Buttons.DPadUp);
        var pressedCrossDown = IsPressed(GameController.Buttons.DPadDown);
        var pressedConfirm = IsPressed(GameController.Buttons.South);

        // Switching page returns before Label is rewritten, so the new page first draws its text
        // on the next frame.
        if (curBundleSubCat == 0)
        {
            if (pressedLeft) { DecMode(); return; }
            if (pressedRight) { IncMode(); return; }
        }

        if (pressedCrossDown) { curBundleSubCat = (curBundleSubCat + 1) % numBundleSubCat; }
        // Adding the row count before the modulus wraps Up from row 0 to the last row: (0-1+2)%2 =
        // 1.
        if (pressedCrossUp) { curBundleSubCat = (curBundleSubCat - 1 + numBundleSubCat) % numBundleSubCat; }

        var mgr = GWAssetManager.Inst;
        string str;

        str = curBundleSubCat == 0 ? "* " : string.Empty;
        str += "Bundles\n";

        str += curBundleSubCat == 1 ? "* " : string.Empty;
        str += string.Format("ResourcesBundle : {0}\n", mgr.ResourcesBundleLoaded());

        Label.text = str;
        // ResourcesBundleLoaded was already read for this frame's text, so the effect of Confirm
        // appears on a later frame.
        if (curBundleSubCat == 1 && pressedConfirm) { GWAssetManager.Inst.LoadResourcesBundle(); }
    }
    #endregion ]]]

    #region Update_Textures [[[
    void Update_Textures()
    {
        var pressedLeft = IsPressed(GameController.Buttons.DPadLeft);
        var pressedRight = IsPressed(GameController.Buttons.DPadRight);
        var pressedCrossUp = IsPressed(GameController.Buttons.DPadUp);
        var pressedCrossDown = IsPressed(GameController.Buttons.DPadDown);
        var pressedConfirm = IsPressed(GameController.Buttons.South);

        string str = curTextureSubCat == 0 ? "* " : string.Empty;
        str += "Textures\n";

        if (curTextureSubCat == 0)
        {
            if (pressedLeft) { DecMode(); return; }
            if (pressedRight) { IncMode(); return; }
        }

        if (pressedCrossDown) { curTextureSubCat = (curTextureSubCat + 1) % numTextureSubCat; }
        if (pressedCrossUp) { curTextureSubCat = (curTextureSubCat - 1 + numTextureSubCat) % numTextureSubCat; }

        var texMgr = Mgr.TextureManager;
        int count = texMgr.Entries.Count;
        // Wraps the cursor that Left/Right moved on the previous call: -1 becomes count-1 and
        // count becomes 0; with no entries the value ends at -1 or 0.
        if (currentTexture < 0) { currentTexture = count - 1; }
        else if (currentTexture >= count) { currentTexture = 0; }
        GWTextureManager.Entry texEntry = null;
        var texPath = texEntry == null || texEntry.TextureListing == null ? "<null>" : texEntry.TextureListing.FilePath;
        var isTexLoaded = texEntry == null ? false : texEntry.Loaded;

        str += string.Format(
            (curTextureSubCat == 1 ? "* " : string.Empty) + "Current = {0}/{1}\n",
            currentTexture, count
        );
        str += string.Format("TexturePath = {0}\n", texPath);
        
        str += string.Format(
            (curTextureSubCat == 2 ? "* " : string.Empty) + "Loaded = {0}\n",
            isTexLoaded
        );

        if (isTexLoaded && texEntry.Atlas != null)
        {
            var ncount = texEntry.Atlas.Entries.Count;
            // The atlas cursor ranges over -1..ncount-1; with ncount 3, Right from 2 reaches 3 and
            // wraps to -1, and Left from -1 reaches -2 and wraps to 2.
            if (currentAtlasIdx >= ncount) { currentAtlasIdx = -1; } // -1 shows whole texture
            else if (currentAtlasIdx < -1) { currentAtlasIdx = ncount - 1; } // -1 shows whole texture
            str += string.Format(
                (curTextureSubCat == 3 ? "* " : string.Empty) + "Atlas = {0}/{1}:{2}\n",
                currentAtlasIdx, ncount, (currentAtlasIdx < 0 ? "ALL" : texEntry.Atlas.Entries[currentAtlasIdx].Name)
            );
        }

        Label.text = str;
        // Cursor moves happen after Label is set, so the shown index is the value before this
        // frame's press, and the wrap above is applied on the next call.
        if (curTextureSubCat == 1)
        {
            if (pressedLeft) currentTexture--;
            if (pressedRight) currentTexture++;

            if (pressedConfirm && texEntry != null && texEntry.TextureListing != null)
            {
                TargetTexture.SetTextureName(texEntry.TextureListing.FilePath);
            }
        }

        if (curTextureSubCat == 3 && isTexLoaded && texEntry.Atlas != null)
        {
            if (pressedLeft) currentAtlasIdx--;
            if (pressedRight) currentAtlasIdx++;
            if (pressedConfirm)
            {
                // At index -1, null is passed instead of an atlas entry name.
                var spriteName = (currentAtlasIdx >= 0) ? texEntry.Atlas.Entries[currentAtlasIdx].Name : null;
                TargetTexture.SetTextureSpriteName(spriteName);
            }
        }
    }
    #endregion ]]]

    #region Update_Sounds [[[
    void Update_Sounds()
    {
        var pressedLeft = IsPressed(GameController.Buttons.DPadLeft);
        var pressedRight = IsPressed(GameController.Buttons.DPadRight);
        var pressedCrossUp = IsPressed(GameController.Buttons.DPadUp);
        var pressedCrossDown = IsPressed(GameController.Buttons.DPadDown);
        var pressedConfirm = IsPressed(GameController.Buttons.South);

        var str = curSoundSubCat == 0 ? "* " : string.Empty;
        str +=  "Sounds\n";

        if (curSoundSubCat == 0)
        {
            if (pressedLeft) { DecMode(); return; }
            if (pressedRight) { IncMode(); return; }
        }

        if (pressedCrossDown) { curSoundSubCat = (curSoundSubCat + 1) % numSoundSubCat; }
        if (pressedCrossUp) { curSoundSubCat = (curSoundSubCat - 1 + numSoundSubCat) % numSoundSubCat; }

        var audMgr = Mgr.AudioManager;
        int count = audMgr.Entries.Count;
        if (curSound < 0) { curSound = count - 1; }
        else if (curSound >= count) { curSound = 0; }

        // With no entries the cursor is not a valid index, so the entry stays null and the text
        // shows <null> and Loaded = False.
        GWAudioManager.Entry sndEntry = (count == 0) ? null : audMgr.Entries[curSound];
        var sndPath = sndEntry == null || sndEntry.AudioListing == null ? "<null>" : sndEntry.AudioListing.FilePath;
        var isSndLoaded = sndEntry == null ? false : sndEntry.Loaded;

        str += string.Format(
            (curSoundSubCat == 1 ? "* " : string.Empty) + "Current = {0}/{1}\n",
            curSound, count
        );
        str += string.Format("SoundFilePath = {0}\n", sndPath);

        str += string.Format(
            (curSoundSubCat == 2 ? "* " : string.Empty) + "Loaded = {0}\n",
            isSndLoaded
        );

        if (curSoundSubCat == 1)
        {
            if (pressedLeft) curSound--;
            if (pressedRight) curSound++;

            if (pressedConfirm)
            {
                // Started as a coroutine so this Update returns at once while LoadAndPlaySound
                // waits on the load across frames.
                StartCoroutine(LoadAndPlaySound(sndEntry));
            }
        }

        Label.text = str;
    }

    /// <summary>
    /// Waits until GWAudioManager has loaded the entry, then stops all sounds through SoundManager
    /// before playing the entry's clip.
    /// </summary>
    IEnumerator LoadAndPlaySound(GWAudioManager.Entry entry)
    {
        yield return GWAudioManager.Inst.LoadAudio(entry);

        SoundManager.Inst.StopAll();
        SoundManager.Inst.Play(entry.Audio);
    }
    #endregion ]]]

    #region Update_Musics [[[
    /// <summary>
    /// This page has only its header row; Left/Right switch page and other buttons are ignored.
    /// </summary>
    void Update_Musics()
    {
        var pressedLeft = IsPressed(GameController.Buttons.DPadLeft);
        var pressedRight = IsPressed(GameController.Buttons.DPadRight);

        var str = curMusicSubCat == 0 ? "* " : string.Empty;
        str +=  "Musics\n";

        if (curMusicSubCat == 0)
        {
            if (pressedLeft) { DecMode(); return; }
            if (pressedRight) { IncMode(); return; }
        }

        Label.text = str;
    }
    #endregion ]]]

    /// <summary>
    /// Receives the texture path and the sprite name chosen on the texture page.
    /// </summary>
    public UITexture TargetTexture;
}

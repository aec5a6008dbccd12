/*
 * Loads an emoji sprite sheet through the texture manager and builds a table of BMSymbols from its
 * atlas, keyed by each entry's formatted sequence. LoadEmojis clears that table, stops any earlier
 * load and starts LoadEmojisAsync on EmojiMgr's coroutine runner. The coroutine waits for the
 * managers and initial assets, loads the texture, then fills mEmojis and re-adds queued aliases in
 * the completion callback. mainTexture and alphaTexture return whatever that callback stored, so
 * they stay null until it has run.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AssetBundleEmojiProvider : BasicEmojiProvider {

    public string AssetBundleFilePath;

    protected Texture Texture;
    protected Texture AlphaTexture;
    protected GWTextureAtlas Atlas;
    protected Coroutine loadEmojiCoroutine;

    protected string _FullAssetFilePath;
    public string FullAssetFilePath {
        get {
            // The path is built on first read and cached, so later changes to AssetBundleFilePath
            // have no effect while _FullAssetFilePath is non-empty.
            if (string.IsNullOrEmpty(_FullAssetFilePath)) {
                _FullAssetFilePath = string.Format("{0}{1}.png", GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH, AssetBundleFilePath);
            }

            return _FullAssetFilePath;
        }
    }

    public override void Init() {
        if (HasInitialized)
            return;

        base.Init();
    }

    protected override void LoadEmojis() {
        base.LoadEmojis();

        // With no path set, the table is left as base.LoadEmojis produced it and no coroutine is
        // started.
        if (string.IsNullOrEmpty(AssetBundleFilePath))
            return;

        if (mEmojis == null) {
            mEmojis = new Dictionary<string, BMSymbol>(50);
        }
        else {
            mEmojis.Clear();
        }

        // stop the existing load operation
        if (loadEmojiCoroutine != null) {
            // Stopping the earlier load keeps two callbacks from filling the table at once.
            EmojiMgr.Inst.StopCoroutine(loadEmojiCoroutine);
            loadEmojiCoroutine = null;
        }

        loadEmojiCoroutine = EmojiMgr.Inst.StartCoroutine(LoadEmojisAsync());
    }

    protected IEnumerator LoadEmojisAsync() {
        // Both managers may not exist yet, so this polls once per frame until they do.
        while (GWAssetManager.Inst == null || GWTextureManager.Inst == null) {
            yield return null;
        }

        // Either the initial asset load finishing or the override flag lets the texture load go
        // ahead.
        while (!GWAssetManager.Inst.InitialAssetsLoaded && !GWAssetManager.Inst.AllowTextureLoadingOverride) {
            yield return null;
        }

        string assetFilePath = this.FullAssetFilePath;
        yield return GWTextureManager.Inst.LoadTexture(assetFilePath, null, null, false, false, new Rect(), () => {
            // The entry is looked up by the same captured path the load used; a missing entry,
            // atlas or entry list leaves the table empty and the textures possibly unset.
            GWTextureManager.Entry textureEntry = GWTextureManager.Inst.FindEntry(assetFilePath);
            if (textureEntry == null) {
                return;
            }

            this.Texture = textureEntry.MainTexture;
            this.AlphaTexture = textureEntry.AlphaTexture;
            GWTextureAtlas atlas = textureEntry.Atlas;
            if (atlas == null) {
                return;
            }

            List<GWTextureAtlas.Entry> entries = atlas.Entries;
            if (entries == null) {
                return;
            }

            mEmojis.Clear();
            // Dictionary capacity is twice the atlas entry count.
            mEmojis = new Dictionary<string, BMSymbol>(entries.Count * 2);

            for (int i = 0; i < entries.Count; i++) {
                GWTextureAtlas.Entry entry = entries[i];
                if (entry == null)
                    continue;

                /* matching emoji sequence that user input shold look like, ei :angry: */
                string name = entry.Name;
                string sequence = string.Format(EmojiOutputForm, name);
                BMSymbol symbol = new BMSymbol() {
                    sequence = sequence,
                    spriteName = name
                };

                float entryActualWidth = (float)entry.Width;
                float entryActualHeight = (float)entry.Height;
                // A zero frame size means the sprite was not trimmed, so the frame equals the
                // sprite size.
                float frameWidth = (entry.FrameWidth > 0f) ? (float)entry.FrameWidth : (float)entry.Width;
                float frameHeight = (entry.FrameHeight > 0f) ? (float)entry.FrameHeight : (float)entry.Height;

                float frameLeftPadding = Mathf.Abs((float)entry.FrameX);
                // Example: frame width 64, FrameX -4, width 56 gives left padding 4 and right
                // padding |64 - 4 - 56| = 4.
                float frameRightPadding = Mathf.Abs(frameWidth - frameLeftPadding - entryActualWidth);
                float frameTopPadding = Mathf.Abs((float)entry.FrameY);
                float frameBottomPadding = Mathf.Abs(frameHeight - frameTopPadding - entryActualHeight);

                UISpriteData spriteData = new UISpriteData() {
                    name = name,
                    x = Mathf.RoundToInt((float)entry.X),
                    y = Mathf.RoundToInt((float)entry.Y),
                    width = Mathf.RoundToInt((float)entry.Width),
                    height = Mathf.RoundToInt((float)entry.Height),
                    paddingLeft = Mathf.RoundToInt(frameLeftPadding),
                    paddingTop = Mathf.RoundToInt(frameTopPadding),
                    paddingRight = Mathf.RoundToInt(frameRightPadding),
                    paddingBottom = Mathf.RoundToInt(frameBottomPadding),
                };

                symbol.Validate(spriteData, Texture);
                // Dictionary.Add throws if two atlas entries format to the same sequence.
                mEmojis.Add(sequence, symbol);
            }

            // still need to add aliases like :angry: :=( -.-
            ReAddQueuedAliases();
        }, true);
        // Clearing the handle after the load completes means the next LoadEmojis has no finished
        // coroutine to stop.
        loadEmojiCoroutine = null;
    }

    public override Texture mainTexture {
        get {
            return Texture;
        }
    }

    public override Texture alphaTexture {
        get {
            return AlphaTexture;
        }
    }

    public override BMSymbol MatchEmoji(string text, int offset, int length, bool checkUserOwnsEmoji) {
        return base.MatchEmoji(text, offset, length, checkUserOwnsEmoji);
    }
}

/*
 * Loads the textures of a world map onto a renderer's material in two passes, and sets
 * IsInitialized when they are done. GetRequiredTexturesDictionary turns the TextureName pattern
 * and the five Required flags into pairs of texture name and shader property. InitTexturesAsync
 * then asks GWTextureManager for each PNG and assigns it through GWAssetManager callbacks. A
 * second pass fills any property that is still empty or under 16 pixels wide from a "_Resources"
 * variant. That variant comes from Unity Resources or from an asset bundle, depending on its atlas
 * listing. InitTextures runs this work as a coroutine owned by GWGameState.Inst rather than by
 * this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleTextureToMaterial : MonoBehaviour
{
	/// <summary>
	/// Placeholders in TextureName: this one is replaced by mapType.ToString() and the next by the
	/// TextureType name.
	/// </summary>
	public const string MAP_NAME_HOLDER   = "{Map}";
	public const string TEXTURE_TYPE_HOLDER   = "{Tex}";

    public Renderer Target;
    private Material _TargetMaterial;
    /// <summary>
    /// Indexed by TextureType, so the order must match the enum and the requirements array built in
    /// GetRequiredTexturesDictionary.
    /// </summary>
    public readonly string[] TextureShaderNames = new string[(int)TextureType.Count]
    {
        "_MainTex",
        "_SpecGlossMap",
        "_BumpMap",
        "_ParallaxMap",
        "_EmissionMap",
    };

    public string TextureName = MAP_NAME_HOLDER + "_" + TEXTURE_TYPE_HOLDER;
    public bool AlbedoRequired = true;
    public bool SpecularRequired = true;
    public bool NormalRequired = true;
    public bool HeightRequired = true;
    public bool EmissionRequired = true;

    #region Properties
    public bool IsInitialized { get; protected set; }
    /// <summary>
    /// Falls back to this object's Renderer when Target is unset, and caches the result in
    /// _TargetMaterial so later reads return the same material object; returns null if no Renderer
    /// exists.
    /// </summary>
    public Material TargetMaterial
    {
        get
        {
            if(Target == null ) {
                this.Target = GetComponent<Renderer>();

                if( Target == null )
                    return null;
            }

            if(_TargetMaterial == null ) {
                _TargetMaterial = Target.material;
            }

            return _TargetMaterial;
        }
    }
    #endregion

    #region InitTextures
    public Coroutine InitTextures(WorldMapManager.MapType mapType)
    {
        return GWGameState.Inst.StartCoroutine(InitTexturesAsync(mapType));
    }
    public IEnumerator InitTexturesAsync(WorldMapManager.MapType mapType)
    {
        // Reset first, so callers polling IsInitialized see false while a reload is in progress.
        IsInitialized = false;

        // Shared by the load callbacks below, which append asset fetches to this list while the
        // wait loop is still walking it.
        List<Coroutine> runningCoroutines = new List<Coroutine>(5);
        Dictionary<string, string> requiredTextures = GetRequiredTexturesDictionary(mapType);

        Material targetMaterial = TargetMaterial;
        
        // With no renderer the coroutine ends here, and IsInitialized stays false.
        if(targetMaterial == null ){
            yield break;
        }

        string mapTypeString = mapType.ToString();
        foreach( KeyValuePair<string, string> item in requiredTextures ) {
            string textureName = item.Key;
            string shaderName = item.Value;

            // Properties the material's shader lacks are skipped, so no load is started for them.
            if( !targetMaterial.HasProperty(shaderName) )
                continue;

            // For example ASSET_GRAPHICS_QUALITY_PATH + "WorldMap/M/M_Albedo.png" when the map
            // type string is M and the pattern is the default.
            string assetFilePath = string.Format("{0}WorldMap/{1}/{2}.png", GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH, mapTypeString, textureName);
            runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(assetFilePath, null, textureName, false, false, default(Rect), delegate () {
                GWTextureManager.Entry textureEntry;
                GWTextureAtlas.Entry atlasEntry;

                GWTextureManager.Inst.GetTextureAndAtlasEntries(assetFilePath, textureName, out textureEntry, out atlasEntry);

                // Only a texture registered in both the texture manager and an atlas is fetched
                // and assigned; otherwise the property keeps its current texture.
                if( textureEntry != null && atlasEntry != null ) {
                    runningCoroutines.Add(GWAssetManager.Inst.GetAsset<Texture>(assetFilePath, delegate (Texture gotTexture) {
                        targetMaterial.SetTexture(shaderName, gotTexture);
                    }, true));
                }
            }));
        }

        // Count is read again on each pass, so GetAsset coroutines that callbacks add during these
        // yields are also awaited.
        for(int i = 0; i < runningCoroutines.Count; i++ ) {
            yield return runningCoroutines[i];
        }

        runningCoroutines.Clear();

        // Set default textures if incomplete
        foreach( KeyValuePair<string, string> item in requiredTextures ) {
            string textureName = item.Key;
            string shaderName = item.Value;

            if( !targetMaterial.HasProperty(shaderName) )
                continue;

            // Fallback textures use a fixed "Graphics/3/WorldMap/<map>/<name>_Resources.png" path
            // rather than the quality path.
            string resourceFilePath = string.Format("Graphics/3/WorldMap/{1}/{2}_Resources.png", GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH, mapTypeString, textureName);
            if( !GWTextureManager.Inst.HasEntry(resourceFilePath) )
                continue;

            Texture2D currentTexture = targetMaterial.GetTexture(shaderName) as Texture2D;

            // A property already holding a texture at least 16 pixels wide is treated as loaded; a
            // missing texture, a non-Texture2D one or a narrower one is replaced.
            if( currentTexture != null && currentTexture.width >= 16 )
                continue;                        

            runningCoroutines.Add(GWTextureManager.Inst.LoadTexture(resourceFilePath, null, textureName, false, false, default(Rect), delegate () {
                GWTextureManager.Entry textureEntry;
                GWTextureAtlas.Entry atlasEntry;

                GWTextureManager.Inst.GetTextureAndAtlasEntries(resourceFilePath, textureName, out textureEntry, out atlasEntry);

                if( textureEntry != null && atlasEntry != null ) {
                    // A bundle index of zero or less means the texture ships in Unity Resources
                    // rather than in an asset bundle.
                    if( textureEntry.AtlasListing.BundleIdx <= 0 ) {
                        // Load from Resources
                        string resourcePath = string.Format("Data/{0}", resourceFilePath);
                        // Resources.Load paths carry no extension, so
                        // "Data/Graphics/3/WorldMap/M/M_Albedo_Resources.png" becomes
                        // "Data/Graphics/3/WorldMap/M/M_Albedo_Resources".
                        int extIdx = resourcePath.LastIndexOf(".");
                        if( extIdx >= 0 ) {
                            resourcePath = resourcePath.Substring(0, extIdx);
                        }

                        Texture2D loadedTexture2D = Resources.Load<Texture2D>(resourcePath);
                        if( loadedTexture2D != null ) {
                            targetMaterial.SetTexture(shaderName, loadedTexture2D);
                        }
                    }
                    else {
                        runningCoroutines.Add(GWAssetManager.Inst.GetAsset<Texture>(resourceFilePath, delegate (Texture gotTexture) {
                            targetMaterial.SetTexture(shaderName, gotTexture);
                        }, true));
                    }
                }
            }));            
        }

        // Also awaits the bundle fetches that the callbacks add while the earlier items in this
        // list are being waited on.
        if( runningCoroutines.Count > 0 ) {
            for( int i = 0; i < runningCoroutines.Count; i++ ) {
                yield return runningCoroutines[i];
            }
        }

        IsInitialized = true;
    }

    /// <summary>
    /// An empty or null TextureName yields an empty dictionary, so InitTexturesAsync loads nothing
    /// and still finishes.
    /// </summary>
    public Dictionary<string, string> GetRequiredTexturesDictionary(WorldMapManager.MapType mapType) 
    {
        Dictionary<string, string> assetNameRequirement = new Dictionary<string, string>((int)TextureType.Count);

        if(string.IsNullOrEmpty(TextureName) ) {
            return assetNameRequirement;
        }

        string mapTypeString = mapType.ToString();
        // Same order as TextureType, so requirements[i] gates TextureShaderNames[i].
        bool[] requirements = new bool[(int)TextureType.Count] {
            AlbedoRequired,
            SpecularRequired,
            NormalRequired,
            HeightRequired,
            EmissionRequired,
        };



        for(int i = 0; i < TextureShaderNames.Length; i++ ) {
            // Check if texture required
            if( !requirements[i] )
                continue;

            string textureType = ((TextureType)i).ToString();

            // With the default "{Map}_{Tex}" pattern and map type string M, index 2 gives
            // "M_Normal", which maps to "_BumpMap".
            string textureName = TextureName.Replace(MAP_NAME_HOLDER, mapTypeString).Replace(TEXTURE_TYPE_HOLDER, textureType);
            // The pattern should contain {Tex}; without it every required type produces the same
            // key, and the second Add throws.
            assetNameRequirement.Add(textureName, TextureShaderNames[i]);
        }

        return assetNameRequirement;
    }

    public enum TextureType
    {
        Albedo = 0,
        Specular,
        Normal,
        Height,
        Emission,

        /// <summary>
        /// Not a texture type; it sizes the arrays indexed by this enum.
        /// </summary>
        Count
    }
    #endregion

}

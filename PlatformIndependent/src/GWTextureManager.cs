using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#if UNITY_5
using UnityEngine.SceneManagement;
#endif

using UnityEngine;

public class GWTextureManager : MonoBehaviour
{
	public const string ALPHA_SUFFIX = 	"_ETC1_Alpha.png";

    private Dictionary<string, Entry> _Entries = new Dictionary<string, Entry>();    
	private bool UnloadingEntries;
    
	public Texture2D DownloadingTexture;
	public Texture2D DownloadingTextureAlpha;

	private Shader ETC1Shader;
	private Shader NoAlphaShader;
	private Shader ETC1MaskedShader;
	private Shader NoAlphaMaskedShader;
	
	public static GWTextureManager Inst {
		get {
			return GWAssetManager.Inst.TextureManager;	
		}
	}
	
	[Obsolete("This function is obsolete! Please pass in the fileName instead!")]
	public GWTextureAtlas FindTextureAtlas(Texture texture) {
		if(texture == null) {
			return null;	
		}
		
		Entry matchEntry = FindEntry(texture);
		
		if(matchEntry != null) {
			return matchEntry.Atlas;
		}
		
		return null;
		
	}
	
	public GWTextureAtlas FindTextureAtlas(string fileName) {
		if(string.IsNullOrEmpty(fileName)) {
			return null;
		}
		
		Entry matchEntry = FindEntry(fileName);
		
		if(matchEntry != null) {
			return matchEntry.Atlas;
		}
		
		return null;
		
	}
	
	public Dictionary<string, Entry> Entries {
		get {
			return _Entries;	
		}
	}
	
	public void AppendListing(Listing listing)
	{		
		var textureFiles = listing.Entries.FindAll(el => el.FileType == typeof(Texture2D).ToString());
		
		for(int i=0; i<textureFiles.Count; i++) 
		{
			var entry = textureFiles[i];
			
			//if there's a png file then there should be an xml file that describes it's atlas!
			var pathWithoutExtension = entry.FilePath.Remove(entry.FilePath.LastIndexOf("."));
			var atlasEntry = listing.Entries.Find(el=>el.FileType == typeof(TextAsset).ToString()
							&& el.FilePath.Contains(pathWithoutExtension));
			
			Entry addEntry = null;
			if(Entries.ContainsKey(entry.FilePath))
			{
				addEntry = Entries[entry.FilePath];	
			}
			else
			{
				addEntry = null;
			}
			
			bool addToEntries = (addEntry == null);
			if(addToEntries)
			{
				addEntry = new Entry();	
			}
			
			addEntry.TextureListing = entry;
			addEntry.AtlasListing = atlasEntry;							
			
			//the entries are keyed by the file path with the extension
			if(addToEntries)
			{
				Entries.Add(entry.FilePath, addEntry);
			}
        }
    }

	[Obsolete("This function is obsolete! Please pass in the FileBase or Entry instead")]
	public void SetTextureSpriteName(UITexture target, 
											string nameInAtlas,
											bool alterTextureSize = false,
											bool alterTextureRotation = false,
											Rect defaultUVRect = default(Rect)) {
		
		if(target == null) {
			return;	
		}

		Entry texEntry = FindEntry(target.mainTexture);
		SetTextureSpriteName(texEntry, target, nameInAtlas, alterTextureSize, alterTextureRotation, defaultUVRect);
		
	}
	
	public void SetTextureSpriteName(Entry entry, 
											UITexture target, 
											string nameInAtlas,
											bool alterTextureSize = false,
											bool alterTextureRotation = false,
											Rect defaultUVRect = default(Rect)) {
		
		if(target == null) {
			return;
		}
		
		GWTextureAtlas.Entry atlasEntry = null;
		
		if(entry == null) {
			return;
		}
		
		if(nameInAtlas == null) {
			if(defaultUVRect != default(Rect)) {
				target.uvRect = defaultUVRect;
			} else {
				target.uvRect = new Rect(0,0, 1, 1);
			}
			
			GWTextureAtlas atlas = entry.Atlas;
			
			if(atlas != null && entry.MainTexture != null) {
				atlasEntry = atlas.FindEntry(entry.MainTexture.name);
			}
			
		} else {
			GWTextureAtlas atlas = entry.Atlas;
			
			if(atlas != null) {
				atlasEntry = atlas.FindEntry(nameInAtlas);
				
				if(atlasEntry == null) {
					string nameInAtlasWithoutExtension = nameInAtlas.Replace(".png", string.Empty);
					atlasEntry = atlas.Entries.Find(el => (el.Name.Contains(nameInAtlasWithoutExtension)));
				}
			}
		}
		
		if(atlasEntry != null) {
			
			if(!string.IsNullOrEmpty(nameInAtlas) || alterTextureSize || alterTextureRotation) {
				float textureWidth = target.mainTexture.width;
				float textureHeight = target.mainTexture.height;
				
				float x = atlasEntry.X / textureWidth;
				float width = atlasEntry.Width / textureWidth;
				float height = atlasEntry.Height / textureHeight;
				float y = 1 - (atlasEntry.Y / textureHeight) - height;
				
				target.uvRect = new Rect(x, y, width, height);
				
				if(alterTextureRotation) {
					if(atlasEntry.Rotated) {					
						target.transform.localEulerAngles = new Vector3(0, 0, 90);						
						int oldWidth = target.width;						
						target.width = target.height;						
						target.height = oldWidth;
					} else {
						target.transform.localEulerAngles = Vector3.zero;
					}
				}
				
				if(alterTextureSize) {					
					target.width = (int) atlasEntry.ScaledWidth;					
					target.height = (int) atlasEntry.ScaledHeight;				
				}
			}
		}
		
	}
	
	public Coroutine PreloadTextures(List<string> filePaths, bool showDownloadingNotification = false) {
		return StartCoroutine(PreloadTexturesAsync(filePaths.ToArray(), showDownloadingNotification));
	}
	
	public Coroutine PreloadTextures(string[] filePaths, bool showDownloadingNotification = false) {
		return StartCoroutine(PreloadTexturesAsync(filePaths, showDownloadingNotification));
	}
	
	private IEnumerator PreloadTexturesAsync(string[] filePaths, bool showDownloadingNotification) {		
		var runningCoroutines = new List<Coroutine>();
		
		for(int i=0; i<filePaths.Length; i++) {
			Entry entry = FindEntry(filePaths[i]);
			
			if(entry != null && !entry.Loaded) {
				runningCoroutines.Add(LoadTexture(filePaths[i], null, null, false, false, default(Rect), null,
                    showDownloadingNotification));
			}
		}
		
		for(int i=0; i<runningCoroutines.Count; i++) {
			yield return runningCoroutines[i];
		}	
	}
	
	public Coroutine LoadTexture(string filePath, UITexture target = null, 
									string nameInAtlas = null, 
									bool alterTextureSize = false, 
									bool alterTextureRotation = false,
									Rect defaultUVRect = default(Rect), Action OnComplete = null, bool showDownloadingNotification = false,
									bool waitTilLoadDone = true, bool loadImmediately = true) {		
		Entry entry = FindEntry(filePath);
				
		return LoadTexture(entry, target, nameInAtlas, 
									alterTextureSize, 
									alterTextureRotation,
									defaultUVRect, OnComplete, showDownloadingNotification, waitTilLoadDone, loadImmediately);
	}
	
	public Coroutine LoadTexture(Entry entry, UITexture target = null, 
									string nameInAtlas = null, 
									bool alterTextureSize = false, 
									bool alterTextureRotation = false,
									Rect defaultUVRect = default(Rect), Action OnComplete = null, bool showDownloadingNotification = false,
									bool waitTilLoadDone = true, bool loadImmediately = true) {
		
		// Without waitTilLoadDone the load goes on by itself and a caller's yield waits one frame only.
		Coroutine loading = StartCoroutine(LoadTextureAsync(entry, target, nameInAtlas, 
									alterTextureSize, 
									alterTextureRotation,
									defaultUVRect, OnComplete, showDownloadingNotification, loadImmediately));
		return waitTilLoadDone ? loading : null;
		
	}
	
	private void SetTargetTextureByEntry(Entry entry, 
											UITexture target, 
											string nameInAtlas, 
											bool alterTextureSize = false, 
											bool alterTextureRotation = false,
											Rect defaultUVRect = default(Rect), bool mustBeInTextureTargets = false) {

		if(target == null || (mustBeInTextureTargets && !TextureTargets.ContainsKey(target))
			|| (TextureTargets.ContainsKey(target) && TextureTargets[target].TextureEntry != entry)) {
					
			return;	
		}
		
		if(target.mainTexture != entry.MainTexture) {
			target.mainTexture = entry.MainTexture;
		}
		
		Shader etcShader = null;
		Shader noAlphaShader = null;
		
		if(target.shader.name.ContainsCaseInsenitive("Masked", StringComparison.CurrentCultureIgnoreCase)) {
			if(ETC1MaskedShader == null) {
				ETC1MaskedShader = Shader.Find("Unlit/Transparent Colored Masked ETC1");
			}
			
			if(NoAlphaMaskedShader == null) {
				NoAlphaMaskedShader = Shader.Find("Unlit/Transparent Colored Masked");
			}

			etcShader = ETC1MaskedShader;
			noAlphaShader = NoAlphaMaskedShader;
		} else {
			if(ETC1Shader == null) {
				ETC1Shader = Shader.Find("Unlit/Transparent Colored ETC1");
			}
			
			if(NoAlphaShader == null) {
				NoAlphaShader = Shader.Find("Unlit/Transparent Colored");
			}

			etcShader = ETC1Shader;
			noAlphaShader = NoAlphaShader;
		}

		if(entry.AlphaTexture != null) {
			
			if(target.shader != etcShader) {					
				target.shader = etcShader;
			}
			
			Texture curAlpha = target.alphaTexture;
			if(curAlpha != entry.AlphaTexture) {
				target.alphaTexture = entry.AlphaTexture;
			}
			
		} else if(target.shader != noAlphaShader) {
			target.shader = noAlphaShader;
		}
		
		if(TextureTargets.ContainsKey(target)) {			
			target.type = TextureTargets[target].TextureType;	
			TextureTargets.Remove(target);
		}
			
		SetTextureSpriteName(entry, target, nameInAtlas, 
							alterTextureSize, 
							alterTextureRotation,
							defaultUVRect);
	}
	
	private IEnumerator LoadTextureAsync(Entry entry, UITexture target, 
							string nameInAtlas, 
							bool alterTextureSize, 
							bool alterTextureRotation,
							Rect defaultUVRect = default(Rect), Action OnComplete = null, bool showDownloadingNotification = false, bool loadImmediately = true) {
		
		if(entry == null) {			
			if(target != null) {				
				target.mainTexture = null;
			}
		}
		else
		{				
			if(LoadingEntries.Contains(entry))
			{
				var entryAssetBundleName = 
					GWAssetManager.Inst.GetAssetBundleNameForAsset(entry.TextureListing);
				
				// Only a load wanted at once moves its bundle to the front of the queue.
				if(!string.IsNullOrEmpty(entryAssetBundleName) && loadImmediately)
				{
					GWAssetManager.Inst.RequestLoadAssetFirst(entryAssetBundleName);					
				}
					
				AddTargetTexture(target, entry);
				SetWaitingTexture(target, entry);
				
				while(LoadingEntries.Contains(entry))
				{
					yield return null;
				}
			}

			//if some other thread unloaded our texture, we'll have to wait until it's done
			while(UnloadingEntries)
			{
				yield return null;
			}
			
			if(entry.Loaded)
			{
				if(target != null && TextureTargets.ContainsKey(target))
				{
					target.type = TextureTargets[target].TextureType;	
					TextureTargets.Remove(target);
				}
								
				SetTargetTextureByEntry(entry,
									target,
									nameInAtlas,
									alterTextureSize,
									alterTextureRotation,
									defaultUVRect,
									false);
				
                if (OnComplete != null && OnComplete.Target.SafeToString() != "null")
                {
                    OnComplete();
                }
			}
			else
			{
				AddTargetTexture(target, entry);
				LoadingEntries.Add(entry);
				
				while(!GWAssetManager.Inst.InitialAssetsLoaded && !GWAssetManager.Inst.AllowTextureLoadingOverride ||
					UnloadingEntries) {				
					yield return null;	
				}
				
				if(entry.TextureListing.BundleIdx <= 0)
				{
						string resourcesDataPath = GWAssetManager.GetResourcesDataPathRelativeToResources();
						
						var newPath = resourcesDataPath + entry.TextureListing.FilePath;
						newPath = newPath.Remove(newPath.LastIndexOf(".")); // asset/texture.png to assets/texture, see https://discussions.unity.com/t/74704
						
						var asset = Resources.Load<Texture2D>(newPath);
						entry.MainTexture = asset;
						
						
						//now try to find the alpha texture!
						var alphaTexturePath = newPath + ALPHA_SUFFIX.Remove(ALPHA_SUFFIX.LastIndexOf("."));
						
						Texture2D alphaTexture = Resources.Load<Texture2D>(alphaTexturePath);
						entry.AlphaTexture = alphaTexture;
						
						if(entry.AtlasListing != null)
						{
							var textAsset = Resources.Load<TextAsset>(newPath);
							
							if(textAsset != null)
							{
								GWTextureAtlas atlas = new GWTextureAtlas();
								yield return atlas.ReadFromXMLTextThreaded(textAsset.text);
								
								entry.Atlas = atlas;
							}
						}
							
						SetEntryLoaded(entry, true);			
						
						if(!LoadedEntries.Contains(entry))
						{
							LoadedEntries.Add(entry);
						}
						
						SetTargetTextureByEntry(entry,
													target,
													nameInAtlas,
													alterTextureSize,
													alterTextureRotation,
													defaultUVRect,
													false);				
				}
				else
				{	
					if(target != null)
					{
						SetWaitingTexture(target, entry);
					}
						
					int loadingAssetsStillDownloading = 0;
					
					Texture2D tex = null;
					
					Coroutine texRetrieverCoroutine = 
						GWAssetManager.Inst.GetAsset<Texture2D> (entry.TextureListing,
						                                        asset => {
						tex = asset;
					}, showDownloadingNotification);
					
					loadingAssetsStillDownloading++;
				
					var entryFilePath = entry.TextureListing.FilePath;
					var alphaEntryPath = entryFilePath.Remove(entryFilePath.LastIndexOf(".")) + ALPHA_SUFFIX;

					Texture2D alphaTex = null;
					Coroutine alphaTexRetrieverCoroutine = null;					
					
					Entry alphaEntry = FindEntry(alphaEntryPath);
					
					if(alphaEntry != null)
					{							
						alphaTexRetrieverCoroutine = 
							GWAssetManager.Inst.GetAsset<Texture2D> (alphaEntryPath,
							                                        asset => {
							alphaTex = asset;
						}, false);
						
						loadingAssetsStillDownloading++;
						
					}
					
					Coroutine atlasRetrieverCoroutine = null;
					GWTextureAtlas atlas = null;
					
					TextAsset textAsset = null;
					if(entry.AtlasListing != null)
					{
						atlasRetrieverCoroutine = GWAssetManager.Inst.GetAsset<TextAsset> (entry.AtlasListing, asset => {
							textAsset = asset;
						}, showDownloadingNotification);
						
						loadingAssetsStillDownloading++;
					}
					
					if(atlasRetrieverCoroutine != null)
					{
						yield return atlasRetrieverCoroutine;
						
						if(textAsset != null)
						{
							atlas = new GWTextureAtlas();
							yield return atlas.ReadFromXMLTextThreaded(textAsset.text);
							
							entry.Atlas = atlas;
							loadingAssetsStillDownloading--;
						}
					}
					
					if(texRetrieverCoroutine != null)
					{
						yield  return texRetrieverCoroutine;
						
						if(tex != null)
						{
							entry.MainTexture = tex;
							loadingAssetsStillDownloading--;
							
							if(alphaTexRetrieverCoroutine != null)
							{
								yield return alphaTexRetrieverCoroutine;
								
								if(alphaTex != null)
								{
									entry.AlphaTexture = alphaTex;
									loadingAssetsStillDownloading--;
								}
							}
															
						}
					}
	
					//make sure we also set the alpha entry as loaded
					if(alphaEntry != null)
					{
						SetEntryLoaded(alphaEntry, true);
					}
					
					SetEntryLoaded(entry, loadingAssetsStillDownloading == 0);	
					
					if(target != null && TextureTargets.ContainsKey(target))
					{		
						SetTargetTextureByEntry(entry,
													target,
													nameInAtlas,
													alterTextureSize,
													alterTextureRotation,
													defaultUVRect,
													true);
					}
				}
				
				LoadingEntries.Remove(entry);
				
				if(OnComplete != null && OnComplete.Target.SafeToString() != "null")
				{
					OnComplete();
				}
			}
		}
	}
	
	private void SetEntryLoaded(Entry entry, bool loaded) {
		entry.Loaded = loaded;
		if(loaded) {
			LoadedEntries.Add(entry);
		} else if(LoadedEntries.Contains(entry)) {
			LoadedEntries.Remove(entry);
		}
	}
	
	private List<Entry> LoadedEntries = new List<Entry>();
    private Dictionary<UITexture, TextureTargetEntry> TextureTargets = new Dictionary<UITexture, TextureTargetEntry>();
	private List<Entry> LoadingEntries = new List<Entry>();
	
	public Coroutine UnloadLoadedEntryBundles(bool unloadAllAssets,
                                            string filterEntries = "",
                                            string[] excludeEntries = null)
	{
		return StartCoroutine(UnloadLoadedEntryBundlesAsync(unloadAllAssets, filterEntries, excludeEntries));
	}

	private IEnumerator UnloadLoadedEntryBundlesAsync(bool unloadAllAssets, string filterEntries,
                                                    string[] excludeEntries)
	{		
		if(UnloadingEntries)
		{
			yield break;
		}
		
		float timeStart = Time.realtimeSinceStartup;
		
		UnloadingEntries = true;
		
		yield return GWAssetManager.Inst.ClearAssetLoadQueue();
				
		Entry entry = null;
		
		var assetBundleNames = GWAssetManager.Inst.AssetsListing.AssetBundleNames;
		
		List<string> unloadBundleNames = new List<string>();
		var unload = false;
		var excludeBundle = false;
		
		var keepLoadedAssetBundleNames = GWGameState.Inst.UserData.AvatarData.GetRequiredAvatarAssetBundleNames();
		keepLoadedAssetBundleNames.AddRange(GWAssetManager.NeverUnloadAssetBundles);		
		
		for(int i=LoadedEntries.Count - 1; i>=0;i-- )
		{
			//prevent race conditions by 
			//not un-doing the in progress entries (they'll be loaded when needed)
			if(LoadingEntries.Contains(LoadedEntries[i]))
			{
				continue;
			}
			
			string bundleName = string.Empty;
			do
			{
				entry = LoadedEntries[i];
				
				if(entry == null || entry.TextureListing.BundleIdx <= 0) {
					break;
				}
				else if(entry.TextureListing.BundleIdx > 0)
				{
					if(entry.TextureListing.BundleIdx < assetBundleNames.Count)
					{
						bundleName = assetBundleNames[entry.TextureListing.BundleIdx];
						
						if(filterEntries != null && !bundleName.Contains(filterEntries)) {
							break;
						}	
						
						excludeBundle = false;
						for(int j=0; excludeEntries != null && j<excludeEntries.Length; j++)
						{
							if(bundleName.Contains(excludeEntries[j]))
							{
								excludeBundle = true;
								break;
							}
						}
						if(excludeBundle)
						{
							break;
						}
							
					}
				}
			
				unload = !keepLoadedAssetBundleNames.Contains(bundleName);
				
				if(unload) {
					
					//should catch multiple
					if(!string.IsNullOrEmpty(bundleName) && !unloadBundleNames.Contains(bundleName))
					{						
						unloadBundleNames.Add(bundleName);
					}
					
					entry.Loaded = false;
					entry.MainTexture = null;
					entry.AlphaTexture = null;
					entry.Atlas = null;
					LoadedEntries.RemoveAt(i);
				}
				
			} while(false);
		}		
						
		timeStart = Time.realtimeSinceStartup;
		
		for(int i=0; i<unloadBundleNames.Count; i++)
		{			
			GWAssetManager.Inst.UnloadAssetBundle(unloadBundleNames[i], unloadAllAssets);
			
			if(Time.realtimeSinceStartup - timeStart > Time.fixedDeltaTime)
			{
				yield return null;
				
				timeStart = Time.realtimeSinceStartup;
			}
		}
		
		yield return null;
		
		UnloadingEntries = false;
	}
	
	
	private IEnumerator ReloadTextureBundlesAsync(string[] assetBundleNames)
	{
		for(int i=0; i<assetBundleNames.Length; i++)
		{
			yield return HelperFunctions.waitForEndOfFrame;
			
			while(UnloadingEntries)
			{
				yield return null;
			}
			
			yield return GWAssetManager.Inst.LoadAssetBundle(assetBundleNames[i], false, true);
		}
	}
		
	protected IEnumerator AnimateLoadingTexture(UITexture texture, float speedMultiplier = 0.5f)
	{
		if(GWGameState.Inst == null || GWGameState.Inst.Features == null || !GWGameState.Inst.Features.AnimateDownloadTexture) {
			yield break;	
		}
		
		yield return null;		//it seems to be fixed by at least delaying the animation until the next frame?
		
		while(texture != null && 
			texture.mainTexture == DownloadingTexture && 
			texture.type == UIBasicSprite.Type.Tiled)
		{		
			
			Rect textureRect = texture.uvRect;

			textureRect.x = (textureRect.x + Time.deltaTime * speedMultiplier) % 1f;
			
			texture.uvRect = textureRect;
			
			yield return null;
		}
	}
	
	public Entry FindEntry(string filePath)
	{
		return Entries.ContainsKey(filePath) ? Entries[filePath] : null;
	}
	
	//slow, use sparingly
	[Obsolete("This function is obsolete and should be replaced to pass in the filebase instead!")]
	public GWTextureManager.Entry FindEntry(Texture texture)
	{
		Entry matchEntry = null;
		
		foreach(var kv in Entries)
		{
			if(kv.Value.MainTexture != null && kv.Value.MainTexture == texture)
			{
				matchEntry = kv.Value;
				break;
			}
		}
		
		return matchEntry;
	}
        
	//by default we remember to pass in the filepath as a KEY value
	public bool AtlasExists(string filePath)
	{				
        return HasEntry(filePath);
	}
	
	public bool HasEntry(string filePath)
	{
		return Entries.ContainsKey(filePath);
	}
	
	public bool GetTextureAndAtlasEntries(string filePath, string fileBase, out Entry textureEntry, out GWTextureAtlas.Entry atlasEntry)
	{
		textureEntry = null;
		atlasEntry = null;
			
		textureEntry = FindEntry(filePath);
		
		if(textureEntry == null || textureEntry.Atlas == null || textureEntry.Atlas.Entries == null)
		{
			return false;
		}
		
		atlasEntry = textureEntry.Atlas.FindEntry(fileBase);
			
		if(atlasEntry == null)
		{
			return false;
		}
		
		return true;
	}

	// A live fit picks the side to keep from the area's shape as it is now (an area wider than the art keeps its width,
	// a narrower one its height); any other keeps the width.
	public static Rect FitToAtlasAspectRatio(GWTextureAtlas.Entry textureEntry, float left, float bottom, float width, float height, bool isLive)
	{
		return FitToAtlasAspectRatio(!isLive || width * textureEntry.Height >= height * textureEntry.Width, textureEntry, left, bottom, width, height);
	}

	public static Rect FitToAtlasAspectRatio(bool fitToWidth, GWTextureAtlas.Entry atlasEntryToMatch, float left, float bottom, float width, float height)
	{
		// assume bottom is where it starts off with no adjustment
		Rect matchingRect;

		if(fitToWidth)
		{
			float atlasHeightToWidthAspectRatio = atlasEntryToMatch.Height/ atlasEntryToMatch.Width;
			float matchHeight = width * atlasHeightToWidthAspectRatio;

			//this is how much to adjust downward
			float heightDiff = matchHeight - height;

			if(heightDiff < 0)
			{
				heightDiff = 0;
			}

			float adjustBy = heightDiff / 2;

			matchingRect = new Rect(left,
				                    bottom - adjustBy,
				                    width,
				                    height + heightDiff);

		}
		else
		{
			float atlasWidthToHeightAspectRatio = atlasEntryToMatch.Width / atlasEntryToMatch.Height;
			float matchWidth = height * atlasWidthToHeightAspectRatio;

			//this is how much to adjust leftward
			float widthDiff = matchWidth - width;

			if(widthDiff < 0)
			{
				widthDiff = 0;
			}

			float adjustBy = widthDiff / 2;

			matchingRect = new Rect(left - adjustBy,	//adjust leftward
				                    bottom,
				                    width + widthDiff,	//adjust leftward
				                    height);						
		}

		return matchingRect;
	}
	
    public class Entry
    {
        public ListingEntry TextureListing;
        public ListingEntry AtlasListing;
        public bool Loaded{get;set;}
        public Texture2D MainTexture{get;set;}
        public Texture2D AlphaTexture{get;set;}
        public GWTextureAtlas Atlas{get;set;}

		public override string ToString ()
		{
			return string.Format ("Loaded={0}, ListingEntry={1}", Loaded, TextureListing != null ? TextureListing.FilePath : ("null"));
		}
    }
	
	private class TextureTargetEntry
	{
		public UIBasicSprite.Type TextureType;
		public Entry TextureEntry;
		
		public TextureTargetEntry(UIBasicSprite.Type textureType, Entry entry)
		{
			TextureType = textureType;
			TextureEntry = entry;
		}
	}
	
	
	private void AddTargetTexture(UITexture target, Entry entry) {
		if(target != null) {
			if(TextureTargets.ContainsKey(target))
			{
				TextureTargets[target] = new TextureTargetEntry(TextureTargets[target].TextureType, entry);
			}
			else
			{
				TextureTargets.Add(target, new TextureTargetEntry(target.type, entry));	
			}				
		}
	}
	
	
	private void SetWaitingTexture(UITexture target, Entry entry)
	{
		if(target != null) {
			
			target.mainTexture = DownloadingTexture;
			target.type = UIBasicSprite.Type.Tiled;
			target.uvRect = new Rect(0, 0, 1, 1);
			
			Shader etcShader = null;

			if(target.shader.name.ContainsCaseInsenitive("Masked", StringComparison.CurrentCultureIgnoreCase)) {
				if(ETC1MaskedShader == null) {
					ETC1MaskedShader = Shader.Find("Unlit/Transparent Colored Masked ETC1");
				}

				etcShader = ETC1MaskedShader;
			} else {
				if(ETC1Shader == null) {
					ETC1Shader = Shader.Find("Unlit/Transparent Colored ETC1");
				}			
				
				etcShader = ETC1Shader;
			}

			if(target.shader != etcShader) {					
				target.shader = etcShader;
			}

			Texture curAlpha = target.alphaTexture;
			if(curAlpha != entry.AlphaTexture) {
				target.alphaTexture = entry.AlphaTexture;
			}

			target.alphaTexture = DownloadingTextureAlpha;
			StartCoroutine(AnimateLoadingTexture(target, 0.5f));
		}
	}
}

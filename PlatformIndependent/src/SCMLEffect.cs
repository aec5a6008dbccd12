/*
 * Plays Spriter SCML animations as NGUI textures under this object. Init builds a cache key from
 * the file and animation name. On a cache miss, LoadAnimations parses the XML into texture records
 * and one keyframe timeline per Spriter timeline, then stores them in the static SCMLDataSets so
 * later effects reuse them. Each cached timeline is wrapped in an Animation that owns a child
 * object and UITexture. Every frame, Update advances a scaled clock, and each Animation
 * interpolates the keyframe pair around that time and applies it. When the clock passes
 * AnimationDuration, the effect loops, stops or destroys itself.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class SCMLEffect : MonoBehaviour
{
	//---------------------------------------------------------------------------------------------------
	#region Classes and Structures

	[Serializable]
	public class SCMLData
	{
		/// <summary>
		/// Cached in SCMLDataSets under a "file+animation" key and shared by every effect that
		/// plays that key; the keyframe lists inside Animations are handed directly to each
		/// Animation.
		/// </summary>
		public bool 	Looping;
		public bool 	DestroyOnComplete;
		public float 	AnimationDuration;
		public List<AnimationBase> Animations;
		/// <summary>
		/// Incremented by each Init that builds animations from this entry.
		/// </summary>
		public int 		Usage;
		/// <summary>
		/// Set by PreloadEffect once its temporary effect has filled this entry.
		/// </summary>
		public bool		Preloaded;
	}

	[Serializable]
	public class TextureInfo
	{
		public string	TextureName;
		public int		Width;
		public int		Height;
		/// <summary>
		/// Pivots are fractions of Width and Height, read from the file element with 0.5 when
		/// absent.
		/// </summary>
		public float	PivotX;
		public float	PivotY;

		public override string ToString ()
		{
			return string.Format ("{0} ({1},{2})", TextureName, Width, Height);
		}
	}

	[Serializable]
	public class Keyframe
	{
		/// <summary>
		/// Compared against elapsed seconds times 1000, so key times are in milliseconds.
		/// </summary>
		public float Time = 0F;
		public float X = 0F;
		public float Y = 0F;
		public float ScaleX = 1F;
		public float ScaleY = 1F;
		public float Rotation = 0F;
		public float Alpha = 1F;

		/// <summary>
		/// NaN means the key sets no pivot, so Animation.Update falls back to the texture's own
		/// pivot.
		/// </summary>
		public float PivotX = float.NaN;
		public float PivotY = float.NaN;

		public string Message = string.Empty;

		public TextureInfo TextureInfo = null;

		/// <summary>
		/// Fraction between the previous key and this one from the last Interpolate call.
		/// </summary>
		public float Percentage = 0F;

		/// <summary>
		/// Restores the initializer defaults so a reused results object carries nothing over from
		/// the previous frame.
		/// </summary>
		void Reset ()
		{
			Time = 0F;
			X = 0F;
			Y = 0F;
			ScaleX = 1F;
			ScaleY = 1F;
			Rotation = 0F;
			Alpha = 1F;
			PivotX = float.NaN;
			PivotY = float.NaN;

			TextureInfo = null;
			Percentage = 0F;
			Message = string.Empty;
		}

		/// <summary>
		/// Blends linearly from prevFrame toward this frame at frameTime, writing into results and
		/// allocating it only on first use. For example, prev at 0 ms with X 0 and this at 200 ms
		/// with X 100 give, at 50 ms, a percentage of 0.25 and X 25. Pivot comes from this frame
		/// and texture from prevFrame, so neither is blended; the texture changes only when the
		/// next key pair is reached.
		/// </summary>
		public void Interpolate (ref Keyframe results, Keyframe prevFrame, float frameTime)
		{
			if (results == null)
			{
				results = new Keyframe();
			}
			else
			{
				results.Reset ();
			}

			// Not clamped; with keys sorted by time, the caller picks the pair so frameTime lies
			// between the two key times.
			float percentage = (frameTime - prevFrame.Time) / (this.Time - prevFrame.Time);

			results.X = prevFrame.X + (this.X - prevFrame.X) * percentage;
			results.Y = prevFrame.Y + (this.Y - prevFrame.Y) * percentage;
			results.ScaleX = prevFrame.ScaleX + (this.ScaleX - prevFrame.ScaleX) * percentage;
			results.ScaleY = prevFrame.ScaleY + (this.ScaleY - prevFrame.ScaleY) * percentage;
			results.Alpha = prevFrame.Alpha + (this.Alpha - prevFrame.Alpha) * percentage;
			results.PivotX = this.PivotX;
			results.PivotY = this.PivotY;

			results.Percentage = percentage;
			results.TextureInfo = prevFrame.TextureInfo;



			//find the shortest rotation arc
			float frame0 = prevFrame.Rotation;
			float frame1 = this.Rotation;
			// A jump of more than 180 degrees either way is unwrapped, e.g. 10 to 350 becomes 10
			// to -10 and turns 20 degrees backwards.
			if ((frame1 - frame0) > 180)
			{
				frame1 -= 360;
			}
			else if ((frame1 - frame0) < -180)
			{
				// Likewise, 350 to 10 becomes 350 to 370 and turns 20 degrees forward.
				frame1 += 360;
			}
			
			float distance = frame1 - frame0;
			results.Rotation = frame0 + (distance*percentage);	
		}
	}

	[Serializable]
	public class AnimationBase
	{
		/// <summary>
		/// One Spriter timeline: its keys in file order, its draw depth relative to the effect, and
		/// Duration as the time of its last key.
		/// </summary>
		public string Name;
		public int Depth = 0;
		public float Duration = 0F;
		public List <Keyframe> Keyframes = new List <Keyframe>();

		public AnimationBase() { }

		//---------------------------------------------------------------------------------------------------
		#region Keyframe Retrieval
		public void LoadKeyframe (SCMLEffect scmlEffect, XmlNode timeline)
		{
			// Parses one timeline key element; a missing or unparsable time becomes 0. A key whose
			// time already exists in Keyframes is dropped, so the first key at each time wins.
			Keyframe newFrame = new Keyframe();

			int timeValue = 0;

			string timeData = timeline.GetAttribute ("time", "0");
			int.TryParse (timeData, out timeValue);

			XmlNode objectData = timeline.FindNode ("object");
			
			newFrame.Time = timeValue;
			
			if (Keyframes.Find (item => item.Time == timeValue) == null)
			{
				// Builds the same Folder:File id that LoadAnimations uses for Textures, so the key
				// must point at a file listed in the folders parsed before it.
				string textureID = string.Format ("Folder{0}:File{1}", objectData.GetAttribute ("folder", string.Empty), objectData.GetAttribute ("file", string.Empty));
				
				newFrame.X = objectData.GetFloatAttribute ("x", 0F);
				newFrame.Y = objectData.GetFloatAttribute ("y", 0F);
				newFrame.ScaleX = objectData.GetFloatAttribute ("scale_x", 1F);
				newFrame.ScaleY = objectData.GetFloatAttribute ("scale_y", 1F);
				newFrame.Rotation = objectData.GetFloatAttribute ("angle", 0F);
				newFrame.Alpha = objectData.GetFloatAttribute ("a", 1F);
				newFrame.PivotX = objectData.GetFloatAttribute ("pivot_x", float.NaN);
				newFrame.PivotY = objectData.GetFloatAttribute ("pivot_y", float.NaN);
				
				newFrame.TextureInfo = scmlEffect.Textures[textureID];

				Keyframes.Add (newFrame);
			}
		}
		#endregion
	}

	[Serializable]
	public class Animation : AnimationBase
	{
		/// <summary>
		/// TextureObject carries the interpolated transform, and Texture is its child widget, which
		/// is offset by the pivot.
		/// </summary>
		public GameObject TextureObject;
		public UITexture Texture;
		/// <summary>
		/// The texture record currently shown, compared with the previous key's record to decide
		/// when to reload.
		/// </summary>
		public TextureInfo TextureInfo;

		SCMLEffect Parent;
		/// <summary>
		/// Reused by Interpolate on every Update so that no new frame is allocated per tick.
		/// </summary>
		Keyframe newFrame;


		//---------------------------------------------------------------------------------------------------
		#region Public Functions

		public Animation () { }

		public Animation (SCMLEffect scmlEffect, AnimationBase animBase)
		{
			Parent = scmlEffect;

			this.Name = animBase.Name;
			this.Depth = animBase.Depth;
			this.Duration = animBase.Duration;
			// Assigns the cached list itself, so a frame inserted by Init stays in SCMLDataSets
			// and is seen by later effects using the same key.
			this.Keyframes = animBase.Keyframes;
		}

		//---------------------------------------------------------------------------------------------------
		public void Init ()
		{
			// Taken before any time-0 frame is inserted: the last key's time in milliseconds.
			Duration = Keyframes[Keyframes.Count - 1].Time;

			//if the animation doesn't have frame 1 we'll add it. Use 0,0 and no scale, not sure whether the rotate data should be present or not so just ignore for now.
			bool insertFrame1 = true;
			foreach (Keyframe frame in Keyframes)
			{
				if (frame.Time == 0F)
				{
					insertFrame1 = false;
					break;
				}
			}

			// With keys sorted by time, a key at 0 makes GetKeyframe return a frame past index 0
			// for any time from 0 on, so GetPreviousKeyframe has a frame to return.
			if (insertFrame1)
			{
				// The inserted frame sits at 0,0 with rotation 0 and borrows the first key's
				// texture; a first key with ScaleX 0.3 starts it at 0.01, one with 0.8 at 1.
				Keyframe firstFrame = new Keyframe();
				firstFrame.ScaleX = Keyframes[0].ScaleX < 0.5F ? 0.01F : 1F; //HACK for simple Gems probably. Hide if we're starting at 0 scale.
				firstFrame.ScaleY = Keyframes[0].ScaleY < 0.5F ? 0.01F : 1F; //HACK for simple Gems probably. Hide if we're starting at 0 scale.
				firstFrame.Alpha = Keyframes[0].Alpha < 0.25F ? 0F : 1F; //HACK for gems with alpha 0 at start. Hide if alpha < 0.25.
				firstFrame.TextureInfo = Keyframes[0].TextureInfo;
				Keyframes.Insert (0, firstFrame);
			}

			// The transform child gets position, scale and rotation; the UITexture sits under it
			// so the pivot offset stays separate.
			TextureObject = Parent.gameObject.CreateChild ("GameObject");
			TextureObject.name = Name;
			//Place a marker on texture object to easily distinguish in Unity inspector
			GWMaster.Inst.StartCoroutine (SetBallDotAsync (Parent));

			GameObject textureObject = TextureObject.CreateChild ("UITexture");
			Texture = textureObject.AddComponent <UITexture>();
			Texture.name = Name;
			// Draws at the effect's base depth plus the timeline's z_index or depth attribute.
			Texture.depth = Parent.Depth + Depth;
			// A bottom-left pivot makes local position the lower-left corner, which
			// UpdateTextureAsync shifts by the pivot fraction.
			Texture.pivot = UIWidget.Pivot.BottomLeft;
		}

		/// <summary>
		/// Adds a 48 by 48 marker texture to the transform child, sizing it once the texture name
		/// has been applied.
		/// </summary>
		System.Collections.IEnumerator SetBallDotAsync (SCMLEffect parent)
		{
			UITexture markTexture = TextureObject.AddComponent <UITexture>();
			yield return markTexture.SetTextureName ("ball_dot_2", "PuzzleEffects1");
			markTexture.SetDimensions (48, 48);
		}
		//---------------------------------------------------------------------------------------------------
		void UpdateTexture (TextureInfo textureInfo, Vector2? texturePivot = null)
		{
			// The coroutine runs on GWMaster.Inst rather than on this effect.
			GWMaster.Inst.StartCoroutine (UpdateTextureAsync (textureInfo, texturePivot));
		}

		System.Collections.IEnumerator UpdateTextureAsync (TextureInfo textureInfo, Vector2? texturePivot)
		{
			// Assigned before the first yield, which Unity runs inside StartCoroutine, so the next
			// Update already compares against the new record.
			this.TextureInfo = textureInfo;

			string mainTexture = string.Format ("Graphics/{0}/{1}.png", GWAssetManager.ASSETS_QUALITY, Parent.TextureAtlasName);
			// Looks first for an entry named after the SCML file and texture; if the atlas exists
			// but lacks it, the bare texture name is tried.
			string subTexture = string.Format ("{0}/{1}", Parent.SCMLFile, this.TextureInfo.TextureName);
			yield return Texture.SetTextureName(mainTexture, subTexture);

			GWTextureAtlas atlas = GWTextureManager.Inst.FindTextureAtlas (mainTexture);
			if (atlas != null && atlas.FindEntry (subTexture) == null)
			{
				yield return Texture.SetTextureName(mainTexture, this.TextureInfo.TextureName);
			}

			if (Texture != null)
			{
				Texture.SetDimensions (this.TextureInfo.Width, this.TextureInfo.Height);

				Vector2 textureSACMLackPivot = texturePivot.HasValue ? texturePivot.Value : new Vector2(this.TextureInfo.PivotX, this.TextureInfo.PivotY);
				// Moves the widget so the pivot lands on TextureObject's origin; a 100 by 40
				// texture with pivot 0.5,0.5 is placed at -50,-20.
				Texture.transform.localPosition = new Vector3 (-textureSACMLackPivot.x * this.TextureInfo.Width, -textureSACMLackPivot.y * this.TextureInfo.Height);
			}
		}
		//---------------------------------------------------------------------------------------------------
		public void Update (float elapsedTime)
		{
			float currentTime = elapsedTime * 1000F;
			
			Keyframe curFrame = GetKeyframe (currentTime);
			
			// Null once the time reaches or passes the last key; the transform then stays as it
			// was until the effect resets its clock.
			if (curFrame != null)
			{
				Keyframe prevFrame = GetPreviousKeyframe (curFrame);
			
				curFrame.Interpolate (ref newFrame, prevFrame, currentTime);

				TextureObject.transform.localPosition = new Vector3 (newFrame.X, newFrame.Y);
				TextureObject.transform.localScale = new Vector3 (newFrame.ScaleX, newFrame.ScaleY);
				TextureObject.transform.localEulerAngles = new Vector3 (0F, 0F, newFrame.Rotation);
				Texture.alpha = newFrame.Alpha;

				// A pivot set on the key wins; otherwise the texture's own pivot is used.
				float texturePivotX = float.IsNaN(newFrame.PivotX) ? newFrame.TextureInfo.PivotX : newFrame.PivotX;
				float texturePivotY = float.IsNaN(newFrame.PivotY) ? newFrame.TextureInfo.PivotY : newFrame.PivotY;

				// Reloads when the previous key's texture differs from the one shown, and also on
				// every frame until the widget has a main texture.
				if ((this.TextureInfo != prevFrame.TextureInfo) || (Texture.mainTexture == null))
				{
					UpdateTexture (newFrame.TextureInfo, new Vector2(texturePivotX, texturePivotY));
				}

				// Reapplies the pivot offset each frame when a key overrides it, using the shown
				// texture's size.
				if (!float.IsNaN(newFrame.PivotX) || !float.IsNaN(newFrame.PivotY))
				{
					Texture.transform.localPosition = new Vector3 (-texturePivotX * this.TextureInfo.Width, -texturePivotY * this.TextureInfo.Height);
				}
			}
		}
		#endregion

		//---------------------------------------------------------------------------------------------------
		#region Keyframe Retrieval
		public Keyframe GetKeyframe (float frameTime)
		{
			// Returns the first key strictly later than frameTime, which ends the current segment.
			// A time exactly on a key selects the next key: with keys 0, 200 and 400, a time of
			// 200 ms selects the 400 key. Returns null at or past the last key.
			for (int i = 0; i < Keyframes.Count; i++)
			{
				if (frameTime < Keyframes[i].Time)
				{
					return Keyframes[i];
				}
			}

			return null;
		}

		//---------------------------------------------------------------------------------------------------
		public Keyframe GetPreviousKeyframe (Keyframe curFrame)
		{
			// IndexOf matches by reference, so the key object itself must be passed; the first key
			// has no predecessor and gives null.
			int curIndex = this.Keyframes.IndexOf (curFrame);
			
			if (curIndex > 0)
			{
				return this.Keyframes[curIndex - 1];
			}
			else
			{
				return null;
			}
		}
		#endregion
	}
	#endregion

	#region Public Variables
	/// <summary>
	/// The Resources path and atlas sub-texture names are built from this.
	/// </summary>
	public string SCMLFile;
	/// <summary>
	/// Cache key into SCMLDataSets: file, then "+", then animation name, with a null name treated
	/// as empty.
	/// </summary>
	public string SCMLAnimationName;
	public string SubAnimationName;

	public string TextureAtlasName;
	/// <summary>
	/// In milliseconds, compared to ElapsedTime * 1000 in Update.
	/// </summary>
	public float AnimationDuration;
	/// <summary>
	/// Seconds of effect time, already multiplied by TimeScale.
	/// </summary>
	public float ElapsedTime;
	public bool Looping;
	
	public float TimeScale = 1F;
	/// <summary>
	/// When true, the next eligible Update loads the effect if needed and starts it; it is cleared
	/// once playback begins.
	/// </summary>
	public bool StartEffect = true;
	public bool DestroyOnComplete = true;
	public int Depth = 50;

	public List<Animation> Animations = new List<Animation>();
	/// <summary>
	/// Filled only when this instance parses the file; cached keyframes already hold their
	/// TextureInfo references.
	/// </summary>
	public Dictionary<string, TextureInfo> Textures = new Dictionary<string, TextureInfo>();
	#endregion

	/// <summary>
	/// Shared by every effect in the process.
	/// </summary>
	public static Dictionary<string, SCMLData> SCMLDataSets = new Dictionary<string, SCMLData>();

	/// <summary>
	/// Together with StartEffect, decides whether Update advances the clock.
	/// </summary>
	bool AnimStarted = false;

//---------------------------------------------------------------------------------------------------
#region Effect Factory Methods
	/// <summary>
	/// Instantiates an SCMLEffect prefab to play an animation.
	/// </summary>
	/// <returns>The effect.</returns>
	/// <param name="parent">Parent Transform that the animation playback object resides within.</param>
	/// <param name="position">Relative position to animation parent where effect should be played.</param>
	public static SCMLEffect CreateEffect (Transform parent, Vector3 position)
	{
		// Clones the prefab held by GWMenuSuperSystem and resets world position and rotation
		// before placing it at position relative to parent; a null parent leaves it at the scene
		// root.
		GameObject effect = UnityEngine.Object.Instantiate (GWMenuSuperSystem.Inst.SCMLEffectPrefab.gameObject);
		effect.transform.parent = parent;
		effect.transform.position = Vector3.zero;
		effect.transform.localScale = Vector3.one;
		effect.transform.rotation = Quaternion.identity;
		effect.transform.localPosition = position;
		
		SCMLEffect scmlEffect = effect.GetComponent<SCMLEffect>();
		scmlEffect.transform.localPosition = position;
		
		return scmlEffect;
	}
	
	/// <summary>
	/// Pre-loads an SCML animation into memory so we don't experience slow load performance during playback.
	/// </summary>
	/// <returns><c>true</c>, if effect was preloaded, <c>false</c> otherwise.</returns>
	/// <param name="scmlFile">Scml file.</param>
	/// <param name="animationName">Animation name.</param>
	public static bool PreloadEffect (string scmlFile, string animationName)
	{
		// Returns false when there is no file or the key is already cached, and true otherwise,
		// even if loading found no data.
		if (string.IsNullOrEmpty (scmlFile))
		{
			return false;
		}

		string scmlAnimationName = string.Format ("{0}+{1}", scmlFile, animationName == null ? string.Empty : animationName);
		if (SCMLDataSets.ContainsKey(scmlAnimationName))
		{
			return false;
		}

		// A temporary effect runs Init to parse and cache the data and is destroyed straight
		// after; the cached entry outlives it.
		SCMLEffect scmlEffect = CreateEffect (null, Vector3.zero);

		scmlEffect.Init (scmlFile, string.Empty, animationName, 1F, 1F, 50);

		scmlEffect.gameObject.SafeDestroy ();
		//SCML data caches scmlAnimationName, so we can use that to check for animations and mark them as preloaded.
		if (SCMLEffect.SCMLDataSets.ContainsKey(scmlAnimationName))
		{
			SCMLEffect.SCMLDataSets[scmlAnimationName].Preloaded = true;
		}
		return true;
	}
	#endregion
	
	
	//---------------------------------------------------------------------------------------------------
	void Start ()
	{
	}

	//---------------------------------------------------------------------------------------------------
	public void Init (string scmlFile, string textureAtlasName, float scale = 1F, float timeScale = 1F, int depth = 95)
	{
		// An empty animation name selects the file's first animation.
		Init (scmlFile, textureAtlasName, string.Empty, scale, timeScale, depth);
	}

	//---------------------------------------------------------------------------------------------------
	public void Init (string scmlFile, string textureAtlasName, string animationName, float scale = 1F, float timeScale = 1F, int depth = 50)
	{
		//load file
		this.SCMLFile = scmlFile.Replace ("Brown", "Orange"); //HACK Cheat, to get this working for spedup Gems. The files are orange but we never see them.
		SubAnimationName = animationName;
		SCMLAnimationName = string.Format ("{0}+{1}", SCMLFile, SubAnimationName == null ? string.Empty : SubAnimationName);
		this.TextureAtlasName = textureAtlasName;
		this.Depth = depth;
		this.TimeScale = timeScale;

		
		// Applied to the whole effect, so every child scales with it.
		this.transform.localScale = new Vector3 (scale, scale, scale);
		
		// A repeat Init updates only the settings and scale above; animations built earlier are
		// kept.
		if (Animations.Count > 0)
		{
			//Already loaded
			return;
		}
		
		// LoadAnimations adds an entry for the key even when the asset is missing, so the check
		// below succeeds after a miss too.
		if (!SCMLDataSets.ContainsKey(SCMLAnimationName))
		{
			LoadAnimations (scmlFile);
		}
		
		if (SCMLDataSets.ContainsKey(SCMLAnimationName))
		{
			SCMLDataSets[SCMLAnimationName].Usage++;
			
			Animations = new List<Animation>();
			// Each effect gets its own Animation wrappers and scene objects over the shared cached
			// keyframes.
			foreach (AnimationBase animBase in SCMLDataSets[SCMLAnimationName].Animations)
			{
				Animation newAnim = new Animation (this, animBase);
				newAnim.Init ();
				Animations.Add (newAnim);
			}
			
			// Settings come from the cache, so an effect built from a cache hit matches the one
			// that parsed the file.
			this.Looping = SCMLDataSets[SCMLAnimationName].Looping;
			this.DestroyOnComplete = SCMLDataSets[SCMLAnimationName].DestroyOnComplete;
			this.AnimationDuration = SCMLDataSets[SCMLAnimationName].AnimationDuration;
		}
	}
	
	//---------------------------------------------------------------------------------------------------
	void LoadAnimations (string scmlFile)
	{
		//load animation data
		List<AnimationBase> allAnimations = new List<AnimationBase>();

		// Uses the SCMLFile field set by Init.
		TextAsset scmlAsset = (TextAsset)Resources.Load ("Data/Graphics/3/Spriter/" + SCMLFile);
		
		if (scmlAsset != null)
		{
			XmlNode main = XmlNodeUtil.LoadMainNodeFromText (scmlAsset.text, "spriter_data");
			
			List <XmlNode> folders = main.FindNodes ("folder");
			// Each file element under each folder becomes a TextureInfo keyed Folder:File; ".png"
			// is stripped from the name and missing sizes become 0.
			foreach (XmlNode folder in folders)
			{
				string folderId = folder.GetAttribute ("id", string.Empty);
				foreach (XmlNode file in folder)
				{
					string textureId = string.Format ("Folder{0}:File{1}", folderId, file.GetAttribute ("id", string.Empty));
					
					if (Textures.ContainsKey (textureId))
					{
						continue;
					}
					
					TextureInfo texInfo = new TextureInfo ();
					texInfo.TextureName = file.GetAttribute ("name", string.Empty).Replace (".png", string.Empty);
					texInfo.Width = file.GetIntAttribute ("width", 0);
					texInfo.Height = file.GetIntAttribute ("height", 0);

					texInfo.PivotX = file.GetFloatAttribute ("pivot_x", 0.5F);
					texInfo.PivotY = file.GetFloatAttribute ("pivot_y", 0.5F);
					
					this.Textures.Add (textureId, texInfo);
				}
			}
			// Only the first entity is read. The animation is picked by name with a fallback to
			// the first one, and its first mainline key supplies default depths.
			XmlNode objectsMain = main.FindNode ("entity");
			XmlNode anim = FindAnimationNode (objectsMain, SubAnimationName);
			XmlNode mainlineFirstKey = FindFirstMainlineKey (anim);
			List <XmlNode> timelines = anim.FindNodes ("timeline");
			
			// Read from the entity element: looping is any nonzero integer, and destroyOnComplete
			// is true unless the attribute holds another value.
			this.Looping = 0 != objectsMain.GetIntAttribute ("looping", 0);
			this.DestroyOnComplete = objectsMain.GetAttribute ("destroyOnComplete", "true") == "true";
			// NaN marks a missing length so the fallback below can fill it.
			this.AnimationDuration = objectsMain.GetFloatAttribute ("length", float.NaN);
			
			foreach (XmlNode timeline in timelines)
			{
				allAnimations.Add (this.LoadKeyframe (timeline, mainlineFirstKey));
			}
			
			//if length is not found we create it from the animation max
			if (float.IsNaN (this.AnimationDuration))
			{
				// Takes the largest last-key time among timelines; timelines ending at 300 and 500
				// ms give 500.
				this.AnimationDuration = allAnimations[0].Duration;
				foreach (AnimationBase anim2 in allAnimations)
				{
					this.AnimationDuration = Mathf.Max (this.AnimationDuration, anim2.Duration);
				}
			}
		}
		
		// Cached even when the asset was not found, in which case it holds no animations and
		// carries this effect's current settings.
		SCMLData scmlData = new SCMLData
		{
			Looping = this.Looping,
			DestroyOnComplete = this.DestroyOnComplete,
			AnimationDuration = this.AnimationDuration,
			Animations = allAnimations
		};
		
		// Dictionary.Add throws on a duplicate key, so callers check the cache first.
		SCMLDataSets.Add (SCMLAnimationName, scmlData);
	}

	/// <summary>
	/// Return first mainline key found, or null if there is none.
	/// </summary>
	/// <returns>The first mainline key.</returns>
	XmlNode FindFirstMainlineKey (XmlNode xmlNode)
	{
		XmlNode mainline = xmlNode.FindNode ("mainline");
		if (mainline != null && mainline.HasChildNodes)
		{
			return mainline.FirstChild;
		}
		
		return null;
	}

	/// <summary>
	/// Gets the mainline key depth for a given timeline id.
	/// </summary>
	/// <returns>The mainline key depth.</returns>
	/// <param name="id">Identifier.</param>
	int GetMainlineKeyDepth (XmlNode xmlNode, int id)
	{
		// Scans the children of the mainline key for the one whose timeline attribute equals id
		// and returns its z_index; missing attributes read as 0, and no match gives 0.
		foreach (XmlNode childNode in xmlNode)
		{
			if (childNode.GetIntAttribute ("timeline", 0) == id)
			{
				return childNode.GetIntAttribute ("z_index", 0);
			}
		}

		return 0;
	}


	/// <summary>
	/// Find the animation node in the Scml xml data for the animation name, or returns the first one found if animationName is null.
	/// </summary>
	/// <returns>The animation node.</returns>
	/// <param name="entityNode">Entity node.</param>
	XmlNode FindAnimationNode (XmlNode entityNode, string animationName)
	{
		if (string.IsNullOrEmpty (animationName))
		{
			return entityNode.FindNode ("animation");
		}

		List<XmlNode> animationNodes = entityNode.FindNodes ("animation");
		foreach (XmlNode animationNode in animationNodes)
		{
			if (animationNode.GetAttribute ("name", string.Empty) == animationName)
			{
				return animationNode;
			}
		}

		// A name that matches no animation also falls back to the first one.
		return entityNode.FindNode ("animation");
	}

	//---------------------------------------------------------------------------------------------------
	AnimationBase LoadKeyframe (XmlNode timeline, XmlNode mainline)
	{
		List<XmlNode> objects = timeline.FindNodes ("key");
		AnimationBase newAnim = new AnimationBase ();
		
		newAnim.Name = timeline.GetAttribute ("name", string.Empty);
		newAnim.Keyframes = new List<Keyframe>();

		// Depth defaults to the mainline z_index for this timeline id; a depth attribute on the
		// timeline overrides it, and an unparsable one leaves 0.
		int timelineId = timeline.GetIntAttribute ("id", 0);
		int depth = GetMainlineKeyDepth (mainline, timelineId);
		string depthValue = timeline.GetAttribute ("depth", depth.ToString ());

		int.TryParse (depthValue, out depth);
		newAnim.Depth = depth;
		
		foreach (XmlNode curTimeline in objects)
		{
			newAnim.LoadKeyframe (this, curTimeline);
		}
		
		//Set max duration of all keyframes
		newAnim.Duration = newAnim.Keyframes[newAnim.Keyframes.Count-1].Time;
		
		return newAnim;
	}

	//---------------------------------------------------------------------------------------------------
	public void Update ()
	{
		// Nothing happens until world data and initial assets are ready, unless playback has
		// already begun.
		if ((GWGameState.Inst.WorldData == null || !GWAssetManager.Inst.InitialAssetsLoaded) && !AnimStarted)
		{
			return;
		}
		
		if (!AnimStarted)
		{
			// Holds the clock at 0 while idle so playback begins from the first frame.
			ElapsedTime = 0F;
		}
		
		if (StartEffect && Animations.Count == 0)
		{
			// Lazy load for effects placed with SCMLFile already set; this overload plays the
			// first animation.
			Init (SCMLFile, TextureAtlasName, 1F, 1F, 95);
		}
		
		if (StartEffect || AnimStarted)
		{
			StartEffect = false;
			AnimStarted = true;
			
			// Adds scaled seconds each frame; a TimeScale of 2 completes a 1000 ms animation in
			// about half a second.
			ElapsedTime += Time.deltaTime * TimeScale;
			
			foreach (Animation curAnim in Animations)
			{
				curAnim.Update (ElapsedTime);
			}
			
			// Checked after the animations have drawn this frame; the clock then restarts at 0.
			if (Animations.Count > 0 && ElapsedTime * 1000F > AnimationDuration)
			{
				if (Looping)
				{
					ElapsedTime = 0F;
				}
				else
				{
					// A finished non-looping effect stays idle because StartEffect was already
					// cleared.
					ElapsedTime = 0F;
					AnimStarted = false;
					
					if (DestroyOnComplete)
					{
						this.gameObject.SafeDestroy ();
					}
				}
			}
		}
	}
}

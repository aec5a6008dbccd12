/*
 * Sets up the platform services as one Unity object that persists across scene loads. Awake keeps
 * only the first instance and starts initialisation with the platform's PlatformInit data. The
 * init coroutine loads the listed resource prefabs as children and stores the API key. It then
 * creates the storage and save-data managers, followed by the Android user, achievement, purchase,
 * DLC and utility managers, waiting for each to finish in turn. Any of those last five still null
 * afterwards gets a not-implemented version. Initialised turns true only once that whole sequence
 * finishes, and OnDestroy logs the user out and clears every manager and the static instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace PlatformIndependent
{
	public class PlatformManager : MonoBehaviour
	{
		public const string RESOURCES_PREFAB_LOCATION	= "Prefabs/"	;
		public static float TimeOutTime = 15.0f; //In seconds

		/// <summary>
		/// Set in Awake, or at the start of InitCoroutine if still null; OnDestroy clears it only
		/// when it still points at the instance being destroyed.
		/// </summary>
		public static PlatformManager Inst;

		public AchievementManager AchievementManager { get; private set; }
		public IAPManager         IAPManager         { get; private set; }
		public UserManager        UserManager        { get; private set; }
		public DLCManager         DLCManager         { get; private set; }

		public        UtilityManager      UtilityManager      { get; protected set; }
		public        StorageManager      StorageManager      { get; protected set; }
		public        SaveDataManager     SaveDataManager     { get; protected set; }

		/// <summary>
		/// These return null whenever the active manager is not the Android type, for example a
		/// NotImplemented manager set by InitNotImplemented.
		/// </summary>
		public AndroidAchievementManager AndroidAchievementManager { get { return AchievementManager as AndroidAchievementManager; } }
		public AndroidIAPManager         AndroidIAPManager         { get { return IAPManager         as AndroidIAPManager;         } }
		public AndroidUserManager        AndroidUserManager        { get { return UserManager        as AndroidUserManager;        } }

		public bool Initialised { get; private set; }

		public string APIKey { get; private set; }
		
		public static void DestroyInst()
		{
			if (Inst == null)
			{
				return;
			}

			// Unity defers Destroy to the end of the frame, so Inst stays set until OnDestroy runs
			// and clears it.
			GameObject.Destroy(Inst.gameObject);
		}

		void Awake()
		{
			// A second PlatformManager destroys its own GameObject, and its OnDestroy skips logout
			// because Inst is not that object.
			if (Inst != null && Inst != this)
			{
				UnityEngine.GameObject.Destroy(gameObject);
				return;
			}

			Inst = this;

			// DontDestroyOnLoad works only on root GameObjects, so the object is unparented first.
			transform.parent = null;
			DontDestroyOnLoad(gameObject);

			Init(GWPlatformInit.GetPlatformData());
		}

		protected void OnDestroy()
		{
			// Logout happens only for the active instance, so destroying a duplicate leaves the
			// current session alone.
			if (Inst != null && Inst == this && UserManager != null)
			{
				UserManager.OnLogOut();
			}

			AchievementManager = null;
			IAPManager         = null;
			UserManager        = null;
			DLCManager         = null;
			UtilityManager     = null;
			StorageManager     = null;
			SaveDataManager    = null;
			
			if(Inst == this)
			{
				Inst = null;
			}
		}

		public Coroutine Init(PlatformInit initData)
		{
			return StartCoroutine(InitCoroutine(initData));
		}

		IEnumerator InitCoroutine(PlatformInit initData)
		{
			// Initialised is set only at the very end, so this guard stops only calls made after
			// an earlier run completed.
			if(Initialised)
			{
				yield break;
			}
			
			if(Inst == null)
			{
				Inst = this;
			}

			// Without data the coroutine stops here, so Initialised stays false and no managers
			// are created.
			if(initData == null)
			{
				Debug.LogError("Platform " + Application.platform + " does not have a valid PlatformInit class. Please implement one!");
				yield break;
			}

			string[] resourcesToLoad = initData.ResourceFileNames;

			for (int i = 0; i < resourcesToLoad.Length; i++)
			{
				// With the "Prefabs/" prefix, a name like "Foo" loads Resources/Prefabs/Foo; the
				// default empty array loads nothing.
				string path = RESOURCES_PREFAB_LOCATION + resourcesToLoad[i];

				GameObject instance = Resources.Load<GameObject>(path);

				gameObject.InstantiateChildGameObject(instance);
			}

			APIKey = initData.APIKey;

			yield return StartCoroutine(InitRequiredComponents());

			yield return StartCoroutine(InitAndroid(initData      ));
			yield return StartCoroutine(InitNotImplemented(initData));

			Initialised = true;
		}

		protected IEnumerator InitRequiredComponents()
		{
			bool initSaveData = true;

			// Because the flag is cleared, SaveDataManager is created here but its Init runs later
			// in InitAndroid, after the user manager.
			initSaveData = false;

			SaveDataManager = new AndroidSaveDataManager();
			StorageManager  = new StorageManager();

			if (initSaveData)
			{
				yield return SaveDataManager.Init();
			}

			yield return StorageManager.Init();
		}

		protected IEnumerator InitSteam(PlatformInit initData)
		{
			SteamInit steamInit = initData as SteamInit;

			// After a successful cast this path only logs an error and creates no managers.
			if (steamInit == null)
			{
				Debug.LogError("No SteamInit exists or is of type SteamInit. One must exist to initialise the SteamData");
				yield break;
			}


			Debug.LogError("STEAMWORKS_ENABLED compile flag has not been set for this platform");

		}

		protected IEnumerator InitAndroid(PlatformInit initData)
		{
			if(initData == null)
			{
				Debug.LogError("No InitData exists. One must exist to initialise the Android Platform");
				yield break;
			}
			
			UserManager = new AndroidUserManager();
			yield return UserManager.Init(initData.UserStats);

			if(SaveDataManager != null)
			{
				yield return SaveDataManager.Init();
			}

			AchievementManager = new AndroidAchievementManager();
			// The achievement, purchase and DLC managers are created even when their arrays are
			// null; they are just not initialised, and InitNotImplemented keeps them.
			if(initData.Achievements != null)
			{
				yield return AchievementManager.Init(initData.Achievements);
			}
			
			IAPManager         = new AndroidIAPManager();
			if(initData.IAPItems != null)
			{
				yield return IAPManager.Init(initData.IAPItems);
			}

			// DLC uses the not-implemented manager on this path too.
			DLCManager = new NotImplementedDLCManager();
			if (initData.DLCItems != null)
			{
				yield return DLCManager.Init(initData.DLCItems);
			}
			
			UtilityManager     = new AndroidUtilityManager();

			// Init is called even when RichPresenceItems is null.
			yield return UtilityManager.Init(initData.RichPresenceItems, initData.AppId);
		}

		protected IEnumerator InitAmazon(PlatformInit initData)
		{
			if(initData == null)
			{
				Debug.LogError("No InitData exists. One must exist to initialise the Android Platform");
				yield break;
			}

			// This path only logs an error and creates no managers.
			Debug.LogError("Attempting to run Android Platform Init code on a non-Android platform!");
		}

		protected IEnumerator InitIOS(PlatformInit initData)
		{
			if(initData == null)
			{
				Debug.LogError("No InitData exists. One must exist to initialise the iOS Platform");
				yield break;
			}

			Debug.LogError("Attempting to run iOS Platform Init code on a non-Android platform!");
		}

		/// <summary>
		/// Each block acts only on a manager that is still null, so managers set by InitAndroid are
		/// kept unchanged.
		/// </summary>
		protected IEnumerator InitNotImplemented(PlatformInit initData)
		{
			if(UserManager == null)
			{
				UserManager = new NotImplementedUserManager();
				yield return UserManager.Init(initData.UserStats);
			}

			if(AchievementManager == null)
			{
				AchievementManager = new NotImplementedAchievementManager();
				yield return AchievementManager.Init(initData.Achievements);
			}

			if(IAPManager == null)
			{
				IAPManager = new NotImplementedIAPManager();
				yield return IAPManager.Init(initData.IAPItems);
			}

			if (DLCManager == null)
			{
				DLCManager = new NotImplementedDLCManager();
				yield return DLCManager.Init(initData.DLCItems);
			}

			if(UtilityManager == null)
			{
				UtilityManager = new NotImplementedUtilityManager();
				yield return UtilityManager.Init(initData.RichPresenceItems, initData.AppId);
			}
		}
	}

	/// <summary>
	/// A null array makes InitAndroid skip that manager's Init. ResourceFileNames starts as an
	/// empty array so the prefab loop runs zero times instead of failing on null.
	/// </summary>
	public class PlatformInit
	{
		public string				APIKey				= null;
		public string				AppId				= null;
		public BaseAchievement[]	Achievements		= null;
		public PurchasableItem[]	IAPItems			= null;
		public UserStat[]			UserStats			= null;
		public DLCItem[]			DLCItems			= null;
		public string[]				ResourceFileNames	= new string[0];
		public RichPresenceObject[] RichPresenceItems	= null;
	}

	public class SteamInit : PlatformInit
	{
		public uint		SteamAppId = 420;
	}
}

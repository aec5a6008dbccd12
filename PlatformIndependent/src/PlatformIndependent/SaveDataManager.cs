/*
 * Wraps Unity's PlayerPrefs as a key-value save store with optional cloud mirroring. Each Set call
 * writes PlayerPrefs only when the value changed and then calls Save. Save batches all writes of a
 * frame into one SaveCoroutine, which stamps the save time, flushes PlayerPrefs to disk and, if
 * any write in that frame asked for it, hands CloudSaveData to SaveToCloud. Downloaded cloud data,
 * given as JSON or a dictionary, is either compared with local values to set
 * DoesCloudCodeRequireAttention or written back through the same setters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PlatformIndependent
{
    //Based off playerprefs https://docs.unity3d.com/ScriptReference/PlayerPrefs.html
    public class SaveDataManager
    {
        /// <summary>
        /// Stored under the user prefix through TimestampKey, it holds the epoch time of the last
        /// save, which decides whether cloud or local data is newer.
        /// </summary>
        protected const string TIMESTAMP_KEY = "save_timestamp";
        public static SaveDataManager Inst
        {
            get
            {
                if (PlatformManager.Inst == null)
                {
                    return null;
                }

                return PlatformManager.Inst.SaveDataManager;
			}
        }
        public bool Initialised { get; protected set; }
        public bool IsCloudInitialised { get; protected set; }

        protected Coroutine SaveToDiskCoroutine;
        /// <summary>
        /// One cached yield instruction is reused by every save instead of allocating a new one per
        /// call.
        /// </summary>
        protected WaitForEndOfFrame endOfFrameCoroutine = new WaitForEndOfFrame();

        /// <summary>
        /// Prepended directly to keys by the User methods and by TimestampKey; for identifier "p7",
        /// key "score" becomes "p7score".
        /// </summary>
        protected string UniqueIdentifier = string.Empty;
        protected string TimestampKey { get { return UniqueIdentifier + TIMESTAMP_KEY; } }

        /// <summary>
        /// Mirror of every value written with cloudSave; SaveToCloud receives this dictionary.
        /// </summary>
        protected Dictionary<string, object> CloudSaveData = new Dictionary<string, object>();
        /// <summary>
        /// Copy of the most recent cloud dictionary given to the compare or overwrite methods;
        /// OverwriteSaveDataWithCloudData writes it back into local storage.
        /// </summary>
        public Dictionary<string, object> DownloadedCloudSaveData = new Dictionary<string, object>();

        public enum CloudDataStatus
        {
            Ignored = 0,
            Pending = 1,
            Successful,
            RequiresAttention,
        }
        /// <summary>
        /// Starts as Ignored, the enum's zero value; CompareCloudDataToSaveData sets it to
        /// Successful or RequiresAttention.
        /// </summary>
        public CloudDataStatus DoesCloudCodeRequireAttention;

        /// <summary>
        /// Needs PlatformManager.Inst, which runs the coroutine; the base version marks local and
        /// cloud storage ready at once.
        /// </summary>
        public virtual Coroutine Init()
        {
            return PlatformManager.Inst.StartCoroutine(InitCoroutine());
        }
        protected virtual IEnumerator InitCoroutine()
        {
            IsCloudInitialised = true;
            Initialised = true;
            yield break;
        }

        public virtual void SetUniqueIdentifier(string identifier)
        {
            UniqueIdentifier = identifier;
        }

        /// <summary>
        /// Set by any Save(true) and cleared only by SaveCoroutine, so a single cloud request
        /// within a frame sends the whole batched save to the cloud.
        /// </summary>
        protected bool shouldSaveToCloud = false;
        public virtual Coroutine Save(bool cloudSave = false)
        {
            if(cloudSave && !shouldSaveToCloud)
            {
                shouldSaveToCloud = true;
            }

            //If coroutine exists, return, otherwise, start
            if (SaveToDiskCoroutine != null)
            {
                return SaveToDiskCoroutine;
            }

            SaveToDiskCoroutine = PlatformManager.Inst.StartCoroutine(SaveCoroutine());
            return SaveToDiskCoroutine;
        }
        /// <summary>
        /// Runs once per pending batch. It waits for the end of the frame, so all Set calls of that
        /// frame share one disk write.
        /// </summary>
        protected virtual IEnumerator SaveCoroutine()
        {
            //This way, multiple saves (one per property that changes) do not happen on the same frame
            yield return endOfFrameCoroutine;

            // The cloud flag is read after the wait, so requests made during the frame are
            // included.
            var saveToCloud = shouldSaveToCloud;
            // SetInt runs while SaveToDiskCoroutine still points at this coroutine, so its own
            // Save(true) call returns the running coroutine instead of starting another. The cloud
            // flag it raises is cleared two lines below, after saveToCloud was captured. Because
            // cloudSave is true, the timestamp also goes into CloudSaveData.
            SetInt(TimestampKey, PlatformHelperFunctions.GetCurrentEpochTime(), true);
            // Cleared before the disk write, so any Save call from here on starts a new batch for
            // the next frame.
            SaveToDiskCoroutine = null;
            shouldSaveToCloud = false;

            SaveToDisk();

            if (saveToCloud)
            {
                SaveToCloud(CloudSaveData);
            }
        }
        protected virtual void SaveToDisk()
        {
            PlayerPrefs.Save();
        }

        public virtual bool HasUserKey(string key)
        {
            return HasKey(UniqueIdentifier + key);
        }

        public virtual bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public virtual bool DeleteUserKey(string key)
        {
            return DeleteKey(UniqueIdentifier + key);
        }

        /// <summary>
        /// Returns false for a missing key. Otherwise it removes the key from PlayerPrefs and
        /// CloudSaveData and schedules a save without the cloud flag.
        /// </summary>
        public virtual bool DeleteKey(string key)
        {
            if(!HasKey(key))
            {
                return false;
            }

            PlayerPrefs.DeleteKey(key);
            DeleteCloudDataKey(key);
            Save();

            return true;
        }

        /// <summary>
        /// Wipes all PlayerPrefs, including the timestamp and every user's keys, and empties
        /// CloudSaveData; it always returns true.
        /// </summary>
        public virtual bool DeleteAll()
        {
            PlayerPrefs.DeleteAll();
            DeleteAllCloudData();
            Save();
            return true;
        }

        public virtual float GetFloat(string key, float defaultVal = 0)
        {
            return PlayerPrefs.GetFloat(key, defaultVal);
        }
        public virtual int GetInt(string key, int defaultVal = 0)
        {
            return PlayerPrefs.GetInt(key, defaultVal);
        }
        public virtual string GetString(string key, string defaultVal = "")
        {
            return PlayerPrefs.GetString(key, defaultVal);
        }
        public virtual bool GetBool(string key, bool defaultVal = false)
        {
            // The default becomes 1 or 0, and any non-zero stored int reads as true: a stored 2
            // gives true, and a missing key gives defaultVal.
            return GetInt(key, defaultVal ? 1 : 0) == 0 ? false : true;
        }

        //Add unique identifiers (e.g _123)
        public virtual float GetUserFloat(string key, float defaultVal = 0)
        {
            return this.GetFloat(UniqueIdentifier + key, defaultVal);
        }
        public virtual int GetUserInt(string key, int defaultVal = 0)
        {
            return this.GetInt(UniqueIdentifier + key, defaultVal);
        }
        public virtual string GetUserString(string key, string defaultVal = "")
        {
            return this.GetString(UniqueIdentifier + key, defaultVal);
        }
        public virtual bool GetUserBool(string key, bool defaultVal = false)
        {
            return this.GetBool(UniqueIdentifier + key, defaultVal);
        }

        //Get object
        protected virtual T GetObject<T>(string key, T defaultVal = default(T))
        {
            // A missing key returns defaultVal. Otherwise the stored string is decoded as Base64
            // and the bytes are handed to CryptKeeper.ByteArrayToObject. A failure in decoding or
            // conversion also yields defaultVal, so a corrupt value does not throw to the caller.
            var ret = defaultVal;
            if (!HasKey(key))
            {
                return ret;
            }

            try
            {
                var base64String = GetString(key, string.Empty);
                var data = System.Convert.FromBase64String(base64String);
                ret = CryptKeeper.ByteArrayToObject<T>(data);
            }
            catch (System.Exception)
            {
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// The cloud mirror is updated first, even when the local value is unchanged. Returns false
        /// without writing or saving if the stored value already equals value; otherwise it writes
        /// and schedules a save with the given cloud flag.
        /// </summary>
        public virtual bool SetFloat(string key, float value, bool cloudSave = false)
        {
            SetCloudData(key, value, cloudSave);
            if (GetFloat(key, float.MinValue) == value)
            {
                return false;
            }

            PlayerPrefs.SetFloat(key, value);
            Save(cloudSave);
            return true;
        }

        /// <summary>
        /// Same pattern as SetFloat, with int.MinValue as the default used in the comparison.
        /// </summary>
        public virtual bool SetInt(string key, int value, bool cloudSave = false)
        {
            SetCloudData(key, value, cloudSave);
            if (GetInt(key, int.MinValue) == value)
            {
                return false;
            }

            PlayerPrefs.SetInt(key, value);
            Save(cloudSave);
            return true;
        }

        public virtual bool SetString(string key, string value, bool cloudSave = false)
        {
            SetCloudData(key, value, cloudSave);
            // A missing key returns this fixed default, so the write is skipped only when the
            // stored string, or that default, equals value under ordinal comparison.
            if (GetString(key, "xXx_NotSet_420_BLZAEIT_xXx").Equals(value, System.StringComparison.Ordinal))
            {
                return false;
            }

            PlayerPrefs.SetString(key, value);
            Save(cloudSave);
            return true;
        }

        public virtual bool SetBool(string key, bool value, bool cloudSave = false)
        {
            // Stored as 1 or 0 through SetInt, which matches GetBool treating any non-zero value
            // as true.
            return SetInt(key, value ? 1 : 0, cloudSave);
        }

        //Add unique identifiers (e.g _123)
        public virtual bool SetUserFloat(string key, float value, bool cloudSave = false)
        {
            return this.SetFloat(UniqueIdentifier + key, value, cloudSave);
        }

        public virtual bool SetUserInt(string key, int value, bool cloudSave = false)
        {
            return this.SetInt(UniqueIdentifier + key, value, cloudSave);
        }

        public virtual bool SetUserString(string key, string value, bool cloudSave = false)
        {
            return this.SetString(UniqueIdentifier + key, value, cloudSave);
        }

        public virtual bool SetUserBool(string key, bool value, bool cloudSave = false)
        {
            return this.SetBool(UniqueIdentifier + key, value, cloudSave);
        }

        /// <summary>
        /// Serialises value with BinaryFormatter and stores the Base64 text through SetString, the
        /// form GetObject reads back. Returns false only when something throws; an unchanged string
        /// still returns true.
        /// </summary>
        protected virtual bool SetObject<T>(string key, T value, bool cloudSave = false)
        {
            try
            {
                var ms = new System.IO.MemoryStream();
                var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                bf.Serialize(ms, value);
                var base64String = System.Convert.ToBase64String(ms.ToArray());//this data here has to be put to playerpref
                this.SetString(key, base64String, cloudSave);
                ms.Close();
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs GetCloudDataAsync on the PlatformManager; the base coroutine finishes at once
        /// without fetching anything.
        /// </summary>
        protected Coroutine GetCloudData(string fileName)
        {
            return PlatformManager.Inst.StartCoroutine(GetCloudDataAsync(fileName));
        }

        protected virtual IEnumerator GetCloudDataAsync(string fileName)
        {
            yield break;
        }

        //Cloud Saving
        protected virtual void SaveToCloud(object saveData)
        {
        }

        /// <summary>
        /// Only writes with cloudSave touch the mirror, and an existing entry is overwritten; false
        /// means nothing was mirrored.
        /// </summary>
        protected virtual bool SetCloudData(string key, object value, bool cloudSave)
        {
            if(!cloudSave)
            {
                return false;
            }

            CloudSaveData[key] = value;
            return true;
        }

        protected virtual bool HasCloudDataKey(string key)
        {
            // A null dictionary counts as having no keys.
            if (CloudSaveData == null || !CloudSaveData.ContainsKey(key))
            {
                return false;
            }
            return true;
        }

        protected virtual bool DeleteCloudDataKey(string key)
        {
            if(!HasCloudDataKey(key))
            {
                return false;
            }

            CloudSaveData.Remove(key);
            return true;
        }

        /// <summary>
        /// Recreates the dictionary if it is null, otherwise empties it; it always returns true.
        /// </summary>
        protected virtual bool DeleteAllCloudData()
        {
            if (CloudSaveData == null)
            {
                CloudSaveData = new Dictionary<string, object>();
            }
            else
            {
                CloudSaveData.Clear();
            }

            return true;
        }

        protected virtual Dictionary<string, object> ExtractSaveDataFromJSON(string json)
        {
            // Null or empty text, and JSON that GWJson.DeserializeObject cannot parse, both give
            // null, which the callers treat as nothing to apply.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            var saveDataDict = new Dictionary<string, object>();
            try
            {
                saveDataDict = GWJson.DeserializeObject<Dictionary<string, object>>(json);
            }
            catch (System.Exception)
            {
                return null;
            }
            return saveDataDict;
        }

        protected virtual bool SetSaveFromCloudData(string json)
        {
            return SetSaveFromCloudData(ExtractSaveDataFromJSON(json));
        }

        protected virtual bool SetSaveFromCloudData(Dictionary<string, object> overwriteDict, bool checkTimestamp = true)
        {
            if (overwriteDict == null)
            {
                return false;
            }

            // The copy is kept first, so it stays available to OverwriteSaveDataWithCloudData even
            // when the data is not applied here.
            DownloadedCloudSaveData = new Dictionary<string, object>(overwriteDict);

            // A missing local timestamp counts as 0, and a missing or non-int cloud one as -1, so
            // cloud data without a timestamp never replaces local data while checkTimestamp is
            // set. Example: local 500 and cloud 600 applies the cloud values; local 600 and cloud
            // 600 keeps local.
            var currentTimestamp = GetInt(TimestampKey, 0);
            var cloudDataTimestamp = GetTimeStampFromDict(ref overwriteDict);
            if (checkTimestamp && currentTimestamp >= cloudDataTimestamp)
            {
                //Local data is newer, keep current data
                return false;
            }

            // Each value goes through the setter for its runtime type with cloudSave true, so it
            // is mirrored and the next save goes to the cloud; other types are stored via
            // SetObject. The timestamp key is written too, but SaveCoroutine replaces it with the
            // current time when the batch is saved.
            foreach (var entry in overwriteDict)
            {
                var val = entry.Value;
                if (PlatformHelperFunctions.IsObjectBool(val))
                {
                    SetBool(entry.Key, System.Convert.ToBoolean(val), true);
                }
                else if (PlatformHelperFunctions.IsObjectInt(val))
                {
                    SetInt(entry.Key, System.Convert.ToInt32(val), true);
                }
                else if (PlatformHelperFunctions.IsObjectFloat(val))
                {
                    SetFloat(entry.Key, (float)System.Convert.ToDouble(val), true);
                }
                else if (val is string)
                {
                    SetString(entry.Key, (string)val, true);
                }
                else
                {
                    SetObject(entry.Key, val, true);
                }
            }

            return true;
        }
        
        protected int GetTimeStampFromDict(ref Dictionary<string, object> cloudDict)
        {
            // Gives -1 when the dictionary is null, has no timestamp key, or holds a non-int value
            // under it.
            var ret = -1;
            if(cloudDict == null || !cloudDict.ContainsKey(TimestampKey))
            {
                return ret;
            }

            var retObj = cloudDict[TimestampKey];
            if (PlatformHelperFunctions.IsObjectInt(retObj))
            {
                ret = System.Convert.ToInt32(retObj);
            }
            return ret;
        }

        protected void CompareCloudDataToSaveData(string json)
        {
            CompareCloudDataToSaveData(ExtractSaveDataFromJSON(json));
        }

        /// <summary>
        /// Sets DoesCloudCodeRequireAttention to RequiresAttention when local data is at least as
        /// new or at the first differing value. It sets Successful only when every cloud value
        /// matches local storage, and nothing is written.
        /// </summary>
        protected void CompareCloudDataToSaveData(Dictionary<string, object> cloudDict)
        {
            if (cloudDict == null)
            {
                return;
            }

            DownloadedCloudSaveData = new Dictionary<string, object>(cloudDict);

            var currentTimestamp = GetInt(TimestampKey, 0);
            var cloudDataTimestamp = GetTimeStampFromDict(ref cloudDict);
            // Example: local 700 and cloud 650 flags attention at once without looking at values;
            // local 650 and cloud 700 goes on to compare each key.
            if (currentTimestamp >= cloudDataTimestamp)
            {
                //Local data is newer, keep current data
                DoesCloudCodeRequireAttention = CloudDataStatus.RequiresAttention;
                return;
            }

            foreach (var key in cloudDict)
            {
                var k = key.Key;
                var v = key.Value;
                // The timestamps were already compared above, so that key is left out of the value
                // check.
                if (k == TimestampKey)
                {
                    continue;
                }
                if (PlatformHelperFunctions.IsObjectBool(v))
                {
                    var cloudBool = System.Convert.ToBoolean(v);
                    // Local values are read with the getters' defaults, so a cloud false matches
                    // an absent local bool, and a cloud 0 matches an absent int.
                    var localBool = GetBool(k);
                    if (cloudBool != localBool)
                    {
                        DoesCloudCodeRequireAttention = CloudDataStatus.RequiresAttention;
                        return;
                    }
                }
                else if (PlatformHelperFunctions.IsObjectInt(v))
                {
                    var cloudInt = System.Convert.ToInt32(v);
                    var localInt = GetInt(k);
                    if (cloudInt != localInt)
                    {
                        DoesCloudCodeRequireAttention = CloudDataStatus.RequiresAttention;
                        return;
                    }
                }
                else if (PlatformHelperFunctions.IsObjectFloat(v))
                {
                    var cloudFloat = (float)System.Convert.ToDouble(v);
                    var localFloat = GetFloat(k);
                    if (cloudFloat != localFloat)
                    {
                        DoesCloudCodeRequireAttention = CloudDataStatus.RequiresAttention;
                        return;
                    }
                }
                else if (v is string)
                {
                    var cloudVal = (string)v;
                    var localVal = GetString(k);
                    if (cloudVal != localVal)
                    {
                        DoesCloudCodeRequireAttention = CloudDataStatus.RequiresAttention;
                        return;
                    }
                }
                else
                {
                    var cloudVal = v;
                    var localVal = GetObject<object>(k);
                    if (cloudVal != localVal)
                    {
                        DoesCloudCodeRequireAttention = CloudDataStatus.RequiresAttention;
                        return;
                    }
                }
            }

            DoesCloudCodeRequireAttention = CloudDataStatus.Successful;
            return;
        }

        public void OverwriteSaveDataWithCloudData()
        {
            // Applies the last downloaded dictionary without a timestamp check; before any
            // download it is empty, so nothing changes.
            OverwriteSaveData(DownloadedCloudSaveData);
        }

        public void OverwriteSaveData(string json)
        {
            var saveDataDict = ExtractSaveDataFromJSON(json);
            OverwriteSaveData(saveDataDict);
        }

        public void OverwriteSaveData(Dictionary<string, object> newSaveData)
        {
            // Forces the given values into local storage regardless of timestamps. A null
            // dictionary, for example from JSON that could not be parsed, changes nothing.
            SetSaveFromCloudData(newSaveData, false);
        }
    }
}

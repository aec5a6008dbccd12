/*
 * File storage under Unity's persistent data folder: each file name is joined onto that folder,
 * and reads and writes go through FileSystem. Save either passes data through CryptKeeper.GoToWork
 * or stores it plainly, and Load passes it back through CryptKeeper. A file that fails to load is
 * deleted, so the next load reports it as missing. The shared instance and Init follow the same
 * PlatformManager pattern as the other managers.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Security.Cryptography;

namespace PlatformIndependent
{
    /// <summary>
    /// This class is meant to be a generic interface for saving and loading files. By default,
    /// saved files are written to Application.persistentDataPath
    /// </summary>
    public class StorageManager
    {
        #region StorageManager Instance
        public static StorageManager Inst
        {
            get
            {
                if (PlatformManager.Inst == null)
                {
                    return null;
                }

                return PlatformManager.Inst.StorageManager;
            }
        }

        public bool IsInitialised { get; protected set; }
        #endregion

        #region Directories
        /// <summary>
        /// Read once when the class is first used, with a trailing slash so names can be appended
        /// directly: "save.dat" becomes the folder path followed by "/save.dat".
        /// </summary>
        private static string DATA_PATH = Application.persistentDataPath + "/";
        public static string ASSET_DATA_PATH
        {
            get
            {
                return DATA_PATH;
            }
        }
        #endregion
        
        public virtual Coroutine Init()
        {
            return PlatformManager.Inst.StartCoroutine(InitCoroutine());
        }
        protected virtual IEnumerator InitCoroutine()
        {
            IsInitialised = true;
            yield break;
        }

        public virtual bool DoesAssetExist(string fileName)
        {
            return FileSystem.Exists(DATA_PATH + fileName);
        }

        /// <summary>
        /// Returns the file's MD5 as uppercase hex without separators; for example, bytes AB 01
        /// give "AB01". A missing file or a read failure gives an empty string, and a failure is
        /// also logged.
        /// </summary>
        public virtual string GetAssetHash(string fileName)
        {
            if(!DoesAssetExist(fileName))
            {
                return string.Empty;
            }

            var filePath = DATA_PATH + fileName;
            var sb = string.Empty;
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    using (Stream stream = FileSystem.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        sb = System.BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                    }
                }
            }
            catch(System.Exception e)
            {
                Debug.Log("Failed to get a hash for file: " + fileName + ". Exception message: " + e.Message);
            }

            return sb;
        }

        public virtual void DeleteAsset(string fileName)
        {
            if (DoesAssetExist(fileName))
            {
                FileSystem.Delete(DATA_PATH + fileName);
            }
        }

        /// <summary>
        /// Both overloads leave data null when the file is missing.
        /// </summary>
        protected virtual void LoadAsset(string fileName, out string data)
        {
            data = null;
            if (DoesAssetExist(fileName))
            {
                data = FileSystem.ReadAllText(DATA_PATH + fileName);
            }
        }
        protected virtual void LoadAsset(string fileName, out byte[] data)
        {
            data = null;
            if (DoesAssetExist(fileName))
            {
                data = FileSystem.ReadAllBytes(DATA_PATH + fileName);
            }
        }

        protected virtual void SaveAsset(string fileName, string assetToSave)
        {
            FileSystem.WriteAllText(DATA_PATH + fileName, assetToSave);
        }
        protected virtual void SaveAsset(string fileName, byte[] assetBytes)
        {
            FileSystem.WriteAllBytes(DATA_PATH + fileName, assetBytes);
        }

        /// <summary>
        /// Decoding is done by CryptKeeper.GoToWork&lt;T&gt;. If reading or decoding throws, the
        /// file is deleted and false is returned, so a corrupt file is removed rather than retried.
        /// </summary>
        public virtual bool Load<T>(string fileName, out T data)
        {
            data = default(T);
            if (!DoesAssetExist(fileName))
            {
                return false;
            }

            try
            {
                byte[] fileData;
                LoadAsset(fileName, out fileData);
                data = CryptKeeper.GoToWork<T>(fileData);
            }
            catch (Exception)
            {
                DeleteAsset(fileName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// data is empty for a missing file. Pass the same useCryptKeeper value as the matching
        /// Save call; a throw while reading or decoding deletes the file.
        /// </summary>
        public virtual bool Load(string fileName, out string data, bool useCryptKeeper = true)
        {
            data = string.Empty;
            if (!DoesAssetExist(fileName))
            {
                return false;
            }

            try
            {
                string fileData;
                LoadAsset(fileName, out fileData);
                if (useCryptKeeper)
                {
                    data = CryptKeeper.GoToWork(fileData);
                }
                else
                {
                    data = fileData;
                }  
            }
            catch (Exception)
            {
                DeleteAsset(fileName);
                return false;
            }

            return true;
        }

        public virtual void Save(string fileName, object assetToSave, bool useCryptKeeper = true)
        {
            // Objects become bytes through CryptKeeper.GoToWork, or through
            // CryptKeeper.ObjectToByteArray when useCryptKeeper is false.
            var bytesToSave = useCryptKeeper ? CryptKeeper.GoToWork(assetToSave) : CryptKeeper.ObjectToByteArray(assetToSave);
            SaveAsset(fileName, bytesToSave);
        }

        public virtual void Save(string fileName, string assetToSave, bool useCryptKeeper = true)
        {
            var dataWritten = useCryptKeeper ? CryptKeeper.GoToWork(assetToSave) : assetToSave;
            SaveAsset(fileName, dataWritten);
        }
    }
}

using UnityEngine;
using Newtonsoft.Json;
using System;
using System.IO;

/// <summary>
/// Login and settings as written by the older app; the int flags hold 0 or 1.
/// </summary>
public class PCMobSavedUserData
{
	public string username;
	public string password;
	
	//These are ints because the JSON deserializer doesn't seem to like converting 0/1 to bool values
	public int music;
	public int sound;
	public int fullScreen;
	public int hint;
	public int slowMode;
	public int googleplay;
	public int googleplus;
	public int facebook;
	public int rated;
	public int detailedInfoMode;
	public int globalChat;

	public string steamid;

	public string serverToken;
	public long savetime;

    public string functionName;

    public static PCMobSavedUserData GetPCMobSavedUserData(GoWApplication.eEnvironment environment)
	{
		PCMobSavedUserData savedData = null;
		string saveFileLocation = String.Format("User{0}.json", GoWApplication.ToPCMobSaveDataString(environment));

		//android
		string apkPackageName = Application.identifier;
		// For example "air.com.x.y" becomes "com.x.y": the four characters of "air." are removed.
		// This assumes the prefix is at the start, since Remove always cuts from index 0.
		if (apkPackageName.IndexOf("air.") != -1)
		{
			//the package of the apk where savedata is looked for is one less than the package name
			//if it's a starts with air this needs to be removed to get to the correct package
			apkPackageName = apkPackageName.Remove(0, 4);
		}

		// The folder uses the full identifier first and the stripped name second, e.g.
		// /data/data/air.com.x.y/com.x.y/Local Store.
		string adobeAirSaveFolder = string.Format("/data/data/{0}/{1}/Local Store", Application.identifier, apkPackageName);
		
		if (Directory.Exists(adobeAirSaveFolder))
		{
			string userFilePath = Path.Combine(adobeAirSaveFolder, saveFileLocation);

			if (File.Exists(userFilePath))
			{
				string jsonData = File.ReadAllText(userFilePath);

				if (!string.IsNullOrEmpty(jsonData))
				{
					savedData = GWJson.DeserializeObject<PCMobSavedUserData>(jsonData);
				}
				else
				{
					Debug.Log("User save data structure is invalid: " + jsonData);
				}
			}
			else
			{
				Debug.LogWarning(string.Format("User save data ({0}) does not exist", userFilePath));
			}
		}
		else
		{
			Debug.LogWarning(string.Format("Adobe Air save directory ({0}) does not exist!", adobeAirSaveFolder));
		}
		
		// Returns null when the folder or file is missing or the text is empty, so callers must
		// check for null.
		return savedData;
	}
}

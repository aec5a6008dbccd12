using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Reads the start-up config from the "GoWConfig" resource (JSON of GoWConfigData) when one is
/// shipped, else uses the defaults, and picks the active config account.
/// </summary>
public class GoWConfigComponent : MonoBehaviour
{
	public const string CONFIG_RESOURCE = "GoWConfig";

	public IEnumerator InitAsync()
	{
		GoWConfigData data = null;
		TextAsset configFile = Resources.Load<TextAsset>(CONFIG_RESOURCE);
		if (configFile != null)
		{
			try
			{
				// Lists in the file replace the default lists instead of being added to them.
				data = JsonConvert.DeserializeObject<GoWConfigData>(configFile.text, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
			}
			catch (JsonException e)
			{
				Debug.LogError("The config resource " + CONFIG_RESOURCE + " could not be read, the defaults are used: " + e.Message);
			}
		}

		GoWConfig.Inst = new GoWConfig();
		GoWConfig.Inst.Data = data ?? new GoWConfigData();
		GoWConfig.Ready = true;
		yield break;
	}

	/// <summary>
	/// The active entry is the config account that belongs to this device in the default
	/// environment, else the first account of that environment, else the first account listed.
	/// </summary>
	public IEnumerator DetermineCurrentEntry()
	{
		while (!GoWConfig.Ready)
		{
			yield return null;
		}

		GoWConfigData data = GoWConfig.Inst.Data;
		GoWConfigEntry active = null;
		if (data.Entries != null)
		{
			active = data.Entries.Find(el => el.BelongsToMe && el.Environment == data.DefaultNewUserEnvironment);
			if (active == null)
			{
				active = data.Entries.Find(el => el.Environment == data.DefaultNewUserEnvironment);
			}
			if (active == null && data.Entries.Count > 0)
			{
				active = data.Entries[0];
			}
		}
		GoWConfig.Inst.ActiveEntry = active;
	}
}

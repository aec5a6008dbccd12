using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
/**
 * LocalUser, a serializable object used for local caching of username/password fields. This is such that users don't have to login every time they open GoW.
 * Members should always be public due to C# serialization of objects (this is all done through reflection).
 */
public class LocalUser
{
	public bool Main = false;
	public string Username;
	public string Password;
	public string HeroName;	//only used for console environment
	public GoWApplication.eEnvironment Environment;

	/// <summary>
	/// A user that has only an environment counts as blank; both username and password are needed.
	/// </summary>
	public bool IsBlankLocal()
	{
		//some objects are valid by default and might just have an environment (pre referrer site login and some build versions),
		//return false in all other cases (like after a failed login attempt, and default values don't exist)
		return string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password);
	}

	public bool Equals(LocalUser otherUser)
	{
		// Compares only environment, username and password; Main and HeroName are ignored.
		if (otherUser == null || otherUser.Environment != Environment || otherUser.Username != Username || otherUser.Password != Password)
		{
			return false;
		}
		return true;
	}
}
public class LocalUserList
{
	public List<LocalUser> UserList;

	public LocalUser GetLocalUser()
	{
		if (UserList == null)
		{
			return null;
		}

		//if we are playing, we should auto login to the current build, otherwise it should default
		//to default new user environment marked as main in local user list
		LocalUser returnUser = null;
		// Only entries for the configured default environment are considered.
		GoWApplication.eEnvironment env = GoWConfig.Inst.Data.DefaultNewUserEnvironment;
		for (int i = 0; i < UserList.Count; i++ )
		{
			var localUser = UserList[i];
			if (env == localUser.Environment)
			{
				returnUser = localUser;
				// The first matching entry marked Main wins; otherwise the last match in the list
				// is returned.
				if (returnUser.Main)	//if the user is marked as game first then for this build, return that user
				{
					return returnUser;
				}
			}
		}

		return returnUser;
	}

	public bool HasValidUser()
	{
		if (UserList == null)
		{
			return false;
		}

		//if we are playing, we should auto login to the current build, otherwise it should default
		//to default new user environment marked as main in local user list
		GoWApplication.eEnvironment env = GoWConfig.Inst.Data.DefaultNewUserEnvironment;
		for (int i = 0; i < UserList.Count; i++)
		{
			var localUser = UserList[i];
			// True for any entry in the environment, even one that IsBlankLocal would reject.
			if (env == localUser.Environment)
			{
				return true;
			}
		}

		return false;
	}
}

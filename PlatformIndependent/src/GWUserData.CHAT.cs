/*
 * Adds two chat timestamp fields to the user data, each starting at -1.
 */
using UnityEngine;
using UnityEngine.Networking;
using Facebook.Unity;

using PlatformIndependent;

using Dalnorex.Utility;

using Newtonsoft.Json;

public partial class GWUserData
{
  public long ChatFirstMessageTimestamp = -1;
  public long ChatFirstEmojiTimestamp = -1;
}

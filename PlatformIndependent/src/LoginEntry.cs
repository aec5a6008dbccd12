/*
 * Holds one login profile: credentials, hero name, target environment, and flags for
 * default-config, owned and local users.
 */
using UnityEngine;

using GameDataBlock = System.Collections.Generic.Dictionary<string, object>;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;

public class LoginEntry
{
    public bool IsDefaultConfigEntry;
    public string UserName;
    public string Password;
    public string HeroName;
    public GoWApplication.eEnvironment Environment;
    public bool BelongsToMe;
    public bool LocalUser;
    public bool MainLocalUser;
}

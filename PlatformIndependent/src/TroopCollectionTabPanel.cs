/*
 * Base for the tabs of the troop collection menu: each tab is keyed by a UIModes value, and
 * activating a tab tells the parent menu that this tab's index is now active.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using GooglePlayGames;
using Facebook.Unity;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine.Purchasing;


public class TroopCollectionTabPanel : GWTabPanel
{
	public TroopCollectionMenu.UIModes TabType;
	public TroopCollectionMenu CollectionMenuParent;
	
	/// <summary>
	/// The tab index is the UIModes value cast to int, so each tab's TabType must match its
	/// position in the parent's tab list.
	/// </summary>
	protected override int TabIndex { get { return (int)TabType; } }

	public override void Activate()
	{
		CollectionMenuParent.ActiveTabIndex = TabIndex;
	}

	public override void Deactivate()
	{

	}

	//override with extra things to do when the team changes
	public virtual void TeamListTeamChanged(bool teamUnselected = false) { }

}

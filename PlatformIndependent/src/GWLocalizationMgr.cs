/*
 * Scene-side front end for language changes. Setting Language forwards the value to
 * LocalizationMgr, tells every GWLocalize component to refresh, and reapplies fonts through
 * GWFontManager. Inst is set in Awake, or found lazily by GameObject name.
 */
using System;
using UnityEngine;

public class GWLocalizationMgr : MonoBehaviour
{
	public static GWLocalizationMgr Inst
	{
		get
		{
			if (GWLocalizationMgr._Inst == null)
			{
				GameObject mgrObject = GameObject.Find("GWLocalizationMgr");
				if (mgrObject != null)
				{
					GWLocalizationMgr._Inst = mgrObject.GetComponent<GWLocalizationMgr>();
				}
			}
			return GWLocalizationMgr._Inst;
		}
		private set
		{
			GWLocalizationMgr._Inst = value;
		}
	}

	public LocalizationMgr.Languages Language
	{
		get
		{
			return this._Language;
		}
		set
		{
			// _Language starts as Count, so the first assignment of a real language always counts
			// as a change.
			if (value != this._Language)
			{
				LocalizationMgr.Inst.Language = value;
				this._Language = value;
				this.OnLocalizationChanged();
			}
			// Runs even when the language is unchanged, so assigning the same value still
			// reapplies fonts.
			this.UpdateFont();
		}
	}

	private void Awake()
	{
		GWLocalizationMgr.Inst = this;
	}

	public void UpdateFont()
	{
		if (GWFontManager.Inst == null)
		{
			return;
		}
		GWFontManager.Inst.SetFont(this._Language);
	}

	public void OnLocalizationChanged()
	{
		GWLocalize[] localizeComponents = UnityEngine.Object.FindObjectsOfType<GWLocalize>();
		foreach (GWLocalize gwlocalize in localizeComponents)
		{
			gwlocalize.OnLocalizationChanged();
		}
	}

	private static GWLocalizationMgr _Inst = null;

	private LocalizationMgr.Languages _Language = LocalizationMgr.Languages.Count;
}

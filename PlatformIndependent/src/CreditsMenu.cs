/*
 * Scrolls a credits list built from the Credits text resource and closes itself with a fade once
 * it has scrolled past the end. LoadCredits parses the file once in Start: lines beginning with
 * '#' define named styles (font size, space before, space after) or set the scroll speed, and
 * other lines are text|style entries laid out downward by advancing CurrentYPos. LateUpdate then
 * reuses CurrentYPos as the scroll offset, moving the entry group up at a speed eased between a
 * quarter and 1.75 times the base speed by stick or touch input. ShutDown fades out and pops the
 * menu, and ShuttingDown stops it from running twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreditsMenu : GWMenu
{
	/// <summary>
	/// One named style from the credits file; SpaceBefore and SpaceAfter are added to the layout
	/// cursor around each entry that uses it.
	/// </summary>
	[Serializable]
	public class CreditEntryData
	{
		public int FontSize;
		public float SpaceBefore;
		public float SpaceAfter;
	}

	public UIWidget FaderHolder;
	public UISprite Background;
	public UIWidget EntryGroup;
	public UILabel EntryTitlePrefab;
	public UILabel EntryBodyPrefab;
	public Dictionary<string, CreditEntryData> EntryData;
	public BackgroundAnimator BackgroundAnimatorPrefab;

	public float YSpeed = 75f;
	/// <summary>
	/// Bounds that LateUpdate lerps between; SetInitialSpeed sets them together with YSpeed.
	/// </summary>
	float slowYSpeed;
	float fastYSpeed;
	public float smoothTime = 1f;
	
	public float CurrentYPos { get; set; }
	public float TotalHeight { get; set; }
	/// <summary>
	/// Set by every entry that is not EXTRATEXT, so only the first of consecutive EXTRATEXT lines
	/// gets its space before.
	/// </summary>
	public bool FirstExtraText { get; set; }

	Vector3 nextYPosition; 

	public bool ShuttingDown { get; set; }

	void Start()
	{
		nextYPosition = Vector3.zero; 

		BackgroundAnimator backgroundAnimator = FaderHolder.cachedGameObject.InstantiateChild(BackgroundAnimatorPrefab);
		backgroundAnimator.Init(Panel, Background.depth - 1, false, 1, null, true, 0f, 10f, 1f);

		// A non-positive speed falls back to 75; otherwise the serialized speed sets the slow and
		// fast speeds unless the credits file sets YSpeed.
		SetInitialSpeed(YSpeed);
		if (YSpeed <= 0f)
		{
			SetInitialSpeed(75);
		}
		LoadCredits();

		// Fades the credits in over half a second, from transparent to the widget's authored
		// alpha.
		float standardAlpha = FaderHolder.alpha;
		FaderHolder.alpha = 0f;
		FaderHolder.FadeWidget(FaderHolder.alpha, standardAlpha, 0.500f);
	}

	public override void CloseMenu()
	{
		// Stops a second fade-out when Back is pressed after shutdown has begun.
		if (ShuttingDown)
		{
			return;
		}
		StartCoroutine(ShutDown());
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsBackButton)
		{
			CloseMenu();
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	void LateUpdate()
	{
		float movementAmount = Time.smoothDeltaTime * YSpeed;
		CurrentYPos += movementAmount;

		nextYPosition.y = CurrentYPos;

		EntryGroup.cachedTransform.localPosition = nextYPosition;

		// ShuttingDown stops a new shutdown coroutine from starting on every frame of the fade.
		if (!ShuttingDown && CurrentYPos > TotalHeight)
		{
			StartCoroutine(ShutDown());
		}

		// speed it up if holding down stick, etc...
		float y = ((GameController.PrimaryController.LeftStick.y + 1f) + (GameController.PrimaryController.RightStick.y + 1f)) * 0.25f;
		// On touch, a held touch or left mouse button gives 0.75, the right mouse button gives
		// 0.25, and otherwise the stick value stays.
		if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
		{
			if (Input.touchCount > 0 || Input.GetMouseButton(0))
			{
				y = 0.75f;
			}
			else if (Input.GetMouseButton(1))
			{
				y = 0.25f;
			}
		}

		// With base speed 75, slow is 18.75 and fast is 131.25, so y = 0.5 gives 75 again; YSpeed
		// is overwritten each frame, and the base survives only in these two bounds.
		YSpeed = Mathf.Lerp(slowYSpeed, fastYSpeed, y);
	}

	IEnumerator ShutDown()
	{
		ShuttingDown = true;
		yield return FaderHolder.FadeWidget(FaderHolder.alpha, 0, 0.500f);

		MenuSystem.PopActiveMenu();
	}

	void LoadCredits()
	{
		ShuttingDown = false;
		CurrentYPos = 0;

		EntryGroup.transform.localPosition = new Vector3(0, -540f);

		EntryData = new Dictionary<string, CreditEntryData>();

		TextAsset creditsText = Resources.Load<TextAsset>("Credits");
		// Splitting on both CR and LF and removing empty entries drops blank lines.
		string[] allLines = creditsText.text.Split(new char[]{ '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string line in allLines)
		{
			// comment lines
			if (line.StartsWith("//"))
			{
				continue;
			}

			// load up entry data
			if (line.StartsWith("#"))
			{
				ProcessConfigLine(line);
			}
			// add the actual entries
			else
			{
				ProcessEntry(line);
			}
		}

		// CurrentYPos now holds the layout height; content 3000 units tall gives TotalHeight 3540,
		// and scrolling from -540 covers 4080 units before shutdown starts.
		TotalHeight = CurrentYPos + 540f;
		CurrentYPos = -540f;

		// Hides the templates so only the instantiated entries show.
		EntryBodyPrefab.gameObject.SetActive(false);
		EntryTitlePrefab.gameObject.SetActive(false);
	}

	void SetInitialSpeed(float speed)
	{
		YSpeed = speed;
		slowYSpeed = YSpeed * 0.25f;
		fastYSpeed = YSpeed * 1.75f;
	}

	void ProcessConfigLine(string line)
	{
		// After the '#', the line is either YSpeed,value or key,fontSize,spaceBefore,spaceAfter.
		string[] configData = line.Substring(1).Split(new char[]{ ',' } );
		if (configData[0] == "YSpeed")
		{
			// change the scroll rate
			int newYSpeed;
			// A speed that does not parse leaves the current speeds unchanged.
			if (int.TryParse(configData[1], out newYSpeed))
			{
				SetInitialSpeed(newYSpeed);
			}
		}
		// add some config data by key
		else
		{
			int fontSize = 40;
			int spaceBefore = 0;
			int spaceAfter = 0;

			// TryParse writes 0 on failure, so a font size field that does not parse gives 0, not
			// the default of 40.
			int.TryParse(configData[1], out fontSize);
			int.TryParse(configData[2], out spaceBefore);
			int.TryParse(configData[3], out spaceAfter);

			// Dictionary.Add throws on a repeated key, so each style key must appear once.
			EntryData.Add(configData[0], new CreditEntryData { FontSize = fontSize, SpaceBefore = spaceBefore, SpaceAfter = spaceAfter });
		}
	}

	void ProcessEntry(string entry)
	{
		// Lines with no '|' or with an undefined style name produce no entry.
		string[] splitString = entry.Trim().Split(new char[]{ '|' });
		// first string is text, the second is the entry data reference
		if (splitString.Length >= 2)
		{
			string data = splitString[1];
			string text = splitString[0];

			// find the data associated with the text
			if (EntryData.ContainsKey(data))
			{
				CreditEntryData entryData = EntryData[data];

				// spawn the right prefab
				UILabel newEntryPrefab = data.ContainsCaseInsenitive("Heading") ? EntryTitlePrefab : EntryBodyPrefab;
				UILabel newEntry = EntryGroup.cachedGameObject.InstantiateChild(newEntryPrefab);
				newEntry.fontSize = entryData.FontSize;
				newEntry.TextId(text);

				// space stuff out
				if (data != "EXTRATEXT")
				{
					CurrentYPos += entryData.SpaceBefore;
					FirstExtraText = true;
				}
				else
				{
					if (FirstExtraText)
					{
						CurrentYPos += entryData.SpaceBefore;
					}
					FirstExtraText = false;
				}

				newEntry.transform.localPosition = new Vector3(0, -CurrentYPos);
				CurrentYPos += entryData.SpaceAfter;
			}
		}
	}
}

/*
 * Slides a guild info panel and a row of buttons in from off-screen once guild data has loaded.
 * Awake records each element's resting position and parks it far to the side. Start runs the load
 * coroutine, which tweens everything back along x when it finishes. FetchingData blocks confirm
 * input until then.
 */
using System.Collections;
using UnityEngine;


//GuildCentralMenu
public class GuildCentralMenu : GWMenu
{
	private bool FetchingData
	{
		get;
		set;
	}

	public GuildPermissionsMenu GuildPermissionsMenu;
	public Transform GuildInfoPanelTransform;
	public GameObject[] Buttons;
	
	private Vector3 GuildInfoPanelPos;
	private Vector3[] ButtonPositions;

	//misc functions=--
	private void Awake()
	{
		this.GuildInfoPanelPos = this.GuildInfoPanelTransform.localPosition;
		// Only x is moved off-screen here. GetGuildData later tweens x back to the stored value,
		// which works because Awake runs before Start launches that coroutine.
		this.GuildInfoPanelTransform.localPosition = new Vector3(-2000, this.GuildInfoPanelTransform.localPosition.y);
		
		this.ButtonPositions = new Vector3[this.Buttons.Length];
		for (int i = 0; i < this.Buttons.Length; i++)
		{
			this.ButtonPositions[i] = new Vector3(this.Buttons[i].transform.localPosition.x, this.Buttons[i].transform.localPosition.y);
			this.Buttons[i].transform.localPosition = new Vector3(2000, this.Buttons[i].transform.localPosition.y);
		}
	}
	
	private void Start()
	{
		StartCoroutine(this.GetGuildData());
		PlatformIndependent.AchievementManager.UpdateAchievementStatic(12);
		GWTrophyMgr.Inst.AwardTrophyChecked("Team Player");
	}

	private IEnumerator GetGuildData()
	{
		FetchingData = true;
		GWGetGuildDataLoader guildLoader = GWGetGuildDataLoader.Inst;
		yield return DoWithLoadingScreen(guildLoader.Load());
		FetchingData = false;

		iTween.MoveTo(this.GuildInfoPanelTransform.gameObject, iTween.Hash(new object[]
			{
				"islocal", true,
				"x", this.GuildInfoPanelPos.x,
				"time", 0.25f,
				"easetype", iTween.EaseType.easeOutCubic
			}));

		// Each button's delay grows by 0.02 s per index, so button i = 4 starts 0.08 s after the
		// first, giving a staggered slide-in.
		for (int i = 0; i < this.Buttons.Length; i++)
		{
			iTween.MoveTo(this.Buttons[i], iTween.Hash(new object[]
			{
				"islocal", true,
				"x", this.ButtonPositions[i].x,
				"time", 0.2f,
				"easetype", iTween.EaseType.easeOutCubic,
				"delay", 0.02f * i
			}));

		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// While any loading screen is up, every controller event is swallowed.
		if(GWMenuSuperSystem.Inst.LoadingScreenUsageCounter > 0)
			return true;
		
		if(controllerEvent.Button == GameController.Buttons.North)
		{
			SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
			PushMenu(this.GuildPermissionsMenu);
			return true;
		}
		else if (controllerEvent.IsConfirmButton)
		{
			// Confirm is consumed even while fetching, so no button can be activated before the
			// guild data arrives.
			if (!FetchingData)
			{
				base.OnControllerEvent(controllerEvent);
			}
			return true;
		}
		
		return base.OnControllerEvent(controllerEvent);
	}
}

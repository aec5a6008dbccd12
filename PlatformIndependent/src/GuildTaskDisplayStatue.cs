/*
 * Shows one statue guild task for one of six gem colors: its percent done, gold cost, an
 * "id/total" subtitle, a reward ring tinted by that color, and an optional highlight particle.
 * StatueColor serves as TaskIndex and as the index into KingdomFilebases and GuildData.TasksTotal,
 * so it is kept between 0 and 5. SetTask resets the display to the incomplete-rewards state, and
 * ShowTasksCompleteBonuses later switches it to the complete state with a skill-point bonus.
 */
using System;
using UnityEngine;


public class GuildTaskDisplayStatue : GuildTaskDisplay
{
	/// <summary>
	/// Six entries, one for each allowed StatueColor value 0 to 5; Start picks the background file
	/// from here.
	/// </summary>
	public static readonly string[] KingdomFilebases = new string[6] { "K29", "K06", "K21", "K20", "K30", "K10" };
	[Tooltip("Will clamp to Brown")]
	public GemColor StatueColor;
	public GameObject IncompleteTaskRewardsGroup;
	public GameObject CompleteTaskRewardsGroup;
	public GuildRewardItem[] TaskRewards;
	public GWSizer RewardsParent;
	public UITexture RewardBackground;
	public UILabel TaskSubtitle;
	public UILabel PercentCompletion;
	public UITexture Background;
	public UIWidget ParticleTarget;
	public ParticleEffect RecommendedParticlePrefab;
	public UISprite BonusSkillPointsIcon;
	public UILabel BonusSkillPointsAmount;
	public const int NUM_REWARDS = 2;
	protected ParticleEffect RecommendedParticle;
	protected override int TaskIndex
	{
		get
		{
			return (int)StatueColor;
		}
		set
		{
			// Out-of-range values are clamped, so 9 becomes 5 and -1 becomes 0.
			StatueColor = (GemColor)Mathf.Clamp(value, 0, 5);
		}
	}
	void Start()
	{
		
		// Guards the array lookups below against a value above 5 set in the inspector.
		if ((int)StatueColor > 5) 
		{
			StatueColor = GemColor.Brown;
		}
	
		HelperFunctions.SetTextureAndOffset(this.Background, 
		                                    HelperFunctions.GetBackgroundTextureFilePath(KingdomFilebases[(int)StatueColor]),
		                                    KingdomFilebases[(int)StatueColor]);
	}
	private void SetCompleteTaskRewardsGroupActive(bool active)
	{
		CompleteTaskRewardsGroup.SetActive(active);
		IncompleteTaskRewardsGroup.SetActive(!active);
		TaskComplete = active;
	}
	public void SetTask(GuildTaskData taskData, int currentProgress, int taskLevel, bool isRecommended)
	{
		SetTask(taskData, currentProgress);
		int percent = (int)(((float)currentProgress) / (float)taskData.Cost * 100);
		PercentCompletion.text = string.Format("{0}%", HelperFunctions.LocalizeInt(percent));
		
		
		GoldTaskValue.text = HelperFunctions.LocalizeInt(taskData.Cost);
		SetCompleteTaskRewardsGroupActive(false);
		// Task 3 of 10 tasks for this color shows "3/10".
		TaskSubtitle.text = string.Format("{0}/{1}", taskData.Id, GWGameState.Inst.GuildData.TasksTotal[(int)StatueColor]);
		// Only the second reward slot is filled from the task data; the color tint and fitting
		// wait for the callback that runs once the texture is set.
		if (TaskRewards.Length == 2)
		{
			TaskRewards[1].Init(taskData.Type, taskData.Reward);
			string textureFilepath = string.Format("Graphics/{0}/{1}", GWAssetManager.ASSETS_QUALITY, "MasteryCards.png");
			RewardBackground.SetTextureName(textureFilepath, "spell_mastery_circle_big", vertFlip: false, maintainAspectRatio: true, default(Rect), delegate
            {
                RewardBackground.color = HelperFunctions.GemColorToColor(StatueColor);
                RewardBackground.FitInWidget(textureFilepath, "spell_mastery_circle_big", GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
            }
            );
		}
		else
		{
			Debug.LogWarning("TaskRewards.Length is not 2. Should we be displaying more or less rewards for guild tasks?");
		}
		ShowRecommendedParticle(isRecommended);
	}
	public void ShowRecommendedParticle(bool isRecommended)
	{
		// The particle is created lazily on the first recommended call; while never recommended
		// nothing is created, and after creation it is only shown or hidden. Depth one below the
		// target widget puts it behind that widget.
		if (isRecommended || RecommendedParticle != null)
		{
			if (RecommendedParticle == null)
			{
				RecommendedParticle = ParticleEffect.Create(RecommendedParticlePrefab, ParticleTarget.cachedTransform, ParticleTarget, ParticleTarget.depth - 1);
			}

			RecommendedParticle.gameObject.SetActive(isRecommended);
		}
	}
	public void ShowTasksCompleteBonuses(string skillBonus, int amount)
	{
		SetCompleteTaskRewardsGroupActive(true);
		// "N0" adds group separators and no decimals, so 1500 shows as "1,500" in an English
		// culture.
		BonusSkillPointsAmount.text = "+" + amount.ToString("N0");
		// A skill of "Attack" gives "icon_skill_attack".
		BonusSkillPointsIcon.spriteName = "icon_skill_" + skillBonus.ToLower();
		TaskSubtitle.TextId("[GUILD_TASK_COMPLETE]");
	}
	private string GetRewardSpriteNameForGuildTaskReward(string taskDataType)
	{
		switch (taskDataType)
		{
			case "Gems":
				return "crystal";
			case "Maps":
				return "treasuremaps";
			case "Glory":
				return "glory";
			case "Souls":
				return "soul";
			case "GoldKeys":
				return "unlock_key0";
			case "GloryKeys":
				return "unlock_key1";
			case "GemKeys":
				return "unlock_key2";
			case "EventKeys":
				return "unlock_key3";
			case "Diamonds":
				return "diamond";
			case "Shards":
				return "shard";
			default:
				// Unlisted types fall back to an XP star in the statue's color, such as
				// "xpstar_brown" for Brown.
				return string.Format("xpstar_{0}", StatueColor.ToString().ToLower());
		}
	}
}

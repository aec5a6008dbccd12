/*
 * Shows one stat boon in the Tower of Doom event. The title key and icon come from the stat's enum
 * name, the bonus is the earned boon level, and the bar shows XP earned toward the next level.
 */
using UnityEngine;

public class TowerOfDoomBoonDisplay : MonoBehaviour
{
    public UILabel Title;
    public UILabel StatGain;
    public UISprite StatIcon;
    public UIProgressBar ProgressBar;
    public UILabel ProgressBarValue;


    public void SetData(GuildWarsSentinelDisplay.SentinelType statType, LiveEventsData leData)
    {
        string name = statType.ToString();
        Title.TextId(string.Format("[{0}]", name.ToUpperInvariant()));
        StatIcon.spriteName = "icon_skill_" + name.ToLowerInvariant();

        int boonLevel = leData.GetTowerOfDoomSkillBoon(statType);
        int xpForEarnedBoonLevel = LiveEventsData.GetTowerOfDoomSkillBoonXpForLevel(boonLevel);
        // XP past the current level's threshold, clamped at 0. Level n + 1 needs n + 1 more
        // points. For example, level 2, 7 XP and a threshold of 5 give "2 / 3" and a bar at about
        // 0.67.
        int progressToNextBoons = Mathf.Max(0, leData.GetTowerOfDoomSkillBoonXP(statType) - xpForEarnedBoonLevel);
        ProgressBarValue.text = HelperFunctions.LocalizeInt(progressToNextBoons) + " / " + HelperFunctions.LocalizeInt(boonLevel + 1);
        ProgressBar.value = (float)progressToNextBoons / (float)(boonLevel + 1);

        StatGain.text = "+" + HelperFunctions.LocalizeInt(boonLevel);
    }
}

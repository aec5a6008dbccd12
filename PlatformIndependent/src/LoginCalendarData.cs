/*
 * Holds one login calendar's names, sprites, daily rewards and progress. DaysRemaining takes the
 * tighter of two limits: days left in the day count, or whole days until the end time.
 */
using UnityEngine;

public class LoginCalendarData
{
    public ServerLocalizedString Name;
    public ServerLocalizedString Subtitle;
    public string SpriteNameOverride;
    public string TabIconSpriteName;

    public SimpleReward[] DailyRewards;

    public int CurrentDay;

    public long EndTime = -1;

    public int LoginDayCount = -1;

    private int _daysRemaining = -1;

    public int DaysRemaining
    {
        get
        {
            // Computed on first read and cached, with -1 meaning not yet computed, so later
            // changes to CurrentDay, EndTime or server time are not picked up. E.g. LoginDayCount
            // 7 and CurrentDay 2 give 7 - 3 = 4.
            if(_daysRemaining == -1)
            {
                int numDaysLeft;
                if(LoginDayCount >= 0)
                {
                    numDaysLeft = LoginDayCount - (CurrentDay + 1);
                }
                else
                {
                    numDaysLeft = int.MaxValue;
                }

                int numDaysBeforeEndTime = EndTime >= 0
                    ? (TimeUtil.EpochToDateTime(EndTime * 1000, true) - GWGameState.Inst.ServerTime).Days
                    : int.MaxValue;

                _daysRemaining = Mathf.Min(numDaysLeft, numDaysBeforeEndTime);
            }
            return _daysRemaining;
        }
    }
}

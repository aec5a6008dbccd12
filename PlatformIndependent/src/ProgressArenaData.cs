/*
 * Plain data record of one arena run: difficulty, wins, losses, opponents, status, reward, troop
 * picks and weapon seed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ProgressArenaData
{
    public int Difficulty;
    public int Losses;
    public string[] Opponents;
    public int Status;
    public int Wins;
    public int Reward;
    public int[][] TroopSelectionData;
    public int WeaponSeed;
}

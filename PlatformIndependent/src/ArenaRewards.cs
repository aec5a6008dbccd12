/// <summary>
/// Holds arena reward counts; gold defaults to 25 unless set.
/// </summary>
public class ArenaRewards
{
	public int Keys;
	public int Gold = 25;
	public int Souls;
	public int Trophies;
}

/// <summary>
/// Values of ProgressArenaData.Status, numbered like the other progress statuses (0 = not started,
/// 1 = in progress).
/// </summary>
public enum ArenaProgress
{
	In_Progress = 1,
}

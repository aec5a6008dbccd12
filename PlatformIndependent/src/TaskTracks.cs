/// <summary>
/// The task tracks, in the order TaskData.GetTask searches them; None means any track.
/// </summary>
public enum TaskTracks
{
	None,
	Daily,
	TrackA,
	TrackB,
	TrackC,
	Kingdom,
	Emoji,
	Title,
	Portrait,
	Sticker,
}

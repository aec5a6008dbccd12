/// <summary>
/// The game's names for GameController's input types: Standard is the pad.
/// </summary>
public static class GWInputType
{
	public const GameController.InputType Standard = GameController.InputType.Controller;
}

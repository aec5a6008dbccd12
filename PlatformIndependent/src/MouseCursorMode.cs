/// <summary>
/// The mouse cursor looks; each value indexes GWGameState.MouseCursorTextures, whose first entry is
/// the default cursor.
/// </summary>
public enum MouseCursorMode
{
    Default,
    Button,

    Count,
}

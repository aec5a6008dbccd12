using UnityEngine;

/// <summary>
/// Drives a sprite's name from the string value of a GWObjectPropertyReflector.
/// </summary>
public class GWSpriteReflector : MonoBehaviour
{
    /// <summary>
    /// The reflector providing the sprite name.
    /// </summary>
    public GWObjectPropertyReflector Reflector;

    /// <summary>
    /// The sprite to update.
    /// </summary>
    public UISprite Sprite;

    /// <summary>
    /// The last sprite name that was applied.
    /// </summary>
    public string OldString;

    /// <summary>
    /// Applies the sprite as early as possible. The name guard makes the repeat calls cheap.
    /// </summary>
    void Awake()
    {
        Update();
    }

    void Start()
    {
        Update();
    }

    void OnEnable()
    {
        Update();
    }

    void Update()
    {
        if (Reflector == null || Sprite == null || Reflector.PropType != typeof(string))
        {
            return;
        }

        string spriteName = Reflector.StringValue;
        // An empty name keeps the current sprite, and an unchanged name skips the assignment.
        if (string.IsNullOrEmpty(spriteName) || spriteName == OldString)
        {
            return;
        }

        OldString = spriteName;
        Sprite.spriteName = spriteName;
    }
}

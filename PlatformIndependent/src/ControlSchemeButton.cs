using UnityEngine;

/// <summary>
/// This class is used for a button that switches in and out depending on the current GameController.InputType value.
/// </summary>
public class ControlSchemeButton : MonoBehaviour
{
    public GameController.InputType ControlSchemeToShowObjectIn = GameController.InputType.Touch;
	
	void Awake ()
	{
		// Runs before IgnoreChanges is set, so an object whose scheme doesn't match deactivates
		// itself right away; it stays subscribed because OnDestroy is what unsubscribes.
		OnControlMethodChanged(GameController.PrimaryController.CurrentInputType);
		// Handlers keep firing while the object is inactive, which is how a hidden button
		// reappears when the scheme switches back.
		GameController.OnPrimaryControlMethodChanged += OnControlMethodChanged;
		IgnoreChanges = false;
	}
	
	void OnDestroy ()
	{
		GameController.OnPrimaryControlMethodChanged -= OnControlMethodChanged;
	}

    /// <summary>
    /// Public method for updating the control scheme button. Useful for toggling ignore changes.
    /// <para>* Sets IgnoreChanges to the passed value, before updating if false and after updating if true.</para>
    /// </summary>
    /// <param name="ignoreChanges">Whether to ignore changes when updating.</param>
    public void UpdateControlSchemeButton(bool ignoreChanges)
    {
        // Clear ignore changes before updating if it is false.
        if (!ignoreChanges)
        {
            IgnoreChanges = ignoreChanges;
        }
        // Make sure to force the update for this button, just in case its currently inactive.
        OnControlMethodChanged(GameController.PrimaryController.CurrentInputType);
        // Set ignore changes to true after updating if its true.
        if (ignoreChanges)
        {
            IgnoreChanges = ignoreChanges;
        }
    }

    /// <summary>
    /// Gets or sets whether to ignore changes.
    /// </summary>
    /// <value>Whether to ignore changes.</value>
    public bool IgnoreChanges { get; set; }
    
    /// <summary>
    /// While IgnoreChanges is true the active state is frozen at whatever the last update left it.
    /// </summary>
    public void OnControlMethodChanged(GameController.InputType newControlScheme)
    {
        if (IgnoreChanges)
        {
            return;
        }
        
        // Only an exact match with ControlSchemeToShowObjectIn shows the object; every other input
        // type hides it.
        this.gameObject.SetActive(newControlScheme == ControlSchemeToShowObjectIn);
    }
}

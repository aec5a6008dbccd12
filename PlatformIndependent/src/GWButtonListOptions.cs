/*
 * Lets the player step through a list of option titles with arrow buttons or the D-pad, and shows
 * the current title in a label. ChangeOptionSelected computes the next index. SetOptionDisplay
 * then clamps it, shows or hides the arrows at the ends, runs OnValueChanged and updates the label
 * text. Init replaces the titles and the starting index in one call.
 */
using System.Collections.Generic;
using UnityEngine;

public class GWButtonListOptions : GWButton
{
    public enum Direction
    {
        Horizontal,
        Vertical,

        Count,
    };

    [HideInInspector]
    public List<EventDelegate> OnValueChanged;
    public List<string> CurrentTitles          = new List<string>( 0 ) ;
    public bool WrapOptions                    = true;
    public Direction ButtonDirection           = Direction.Horizontal;
    public UILabel OptionLabel;
    public UISprite IncrementOptionSprite;
    public UISprite DecrementOptionSprite;
    public GWButton IncrementOptionButton;
    public GWButton DecrementOptionButton;
    public bool Loop;

    public int CurrentIndex { get; protected set; }

    public override bool Disabled
    {
        get
        {
            return base.Disabled;
        }
        // Disabling also hides both arrow buttons and both arrow sprites; enabling shows them all
        // again, whatever the current index.
        set
        {
            base.Disabled = value;

            if (IncrementOptionButton != null)
                IncrementOptionButton.gameObject.SetActive(!value);

            if (DecrementOptionButton != null)
                DecrementOptionButton.gameObject.SetActive(!value);

            if (IncrementOptionSprite != null)
                IncrementOptionSprite.gameObject.SetActive(!value);

            if (DecrementOptionSprite != null)
                DecrementOptionSprite.gameObject.SetActive(!value);
        }
    }
    
    public void Init(List<string> availableOptions, int startingIndex)
    {
        CurrentTitles = availableOptions;
        // The index is stored as given; SetOptionDisplay then clamps it into range.
        CurrentIndex = startingIndex;

        SetOptionDisplay(CurrentIndex);
    }

    public override bool OnControllerEvent( ControllerEvent controllerEvent )
    {
        bool receivedEvent = base.OnControllerEvent( controllerEvent ) ;

        // D-pad presses change the option only while the object is active and not disabled. A
        // press in the matching direction consumes the event by returning true; otherwise the base
        // result is returned.
        if( gameObject.activeInHierarchy && !Disabled && controllerEvent.IsDPadButton )
        {
            switch( ButtonDirection )
            {
                case Direction.Horizontal:
                {
                    if( controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight )
                    {
                        int direction = ( controllerEvent.Button == GameController.Buttons.DPadLeft ) ? -1 : 1;
                        ChangeOptionSelected( direction );
                        return true ;
                    }
                    break;
                }
                case Direction.Vertical:
                {
                    if( controllerEvent.Button == GameController.Buttons.DPadUp || controllerEvent.Button == GameController.Buttons.DPadDown )
                    {
                        // In vertical layout, down steps back and up steps forward.
                        int direction = ( controllerEvent.Button == GameController.Buttons.DPadDown ) ? -1 : 1;
                        ChangeOptionSelected( direction );
                        return true ;
                    }
                    break;
                }
            }
        }

        return receivedEvent ;
    } 

    public void NextOption()
    {
        ChangeOptionSelected(1);
    }

    public void PrevOption()
    {
        ChangeOptionSelected(-1);
    }

    public void ChangeOptionSelected(int direction)
    {
        if (CurrentTitles == null)
            return;

        int newIndex = CurrentIndex + direction;

        if (WrapOptions)
        {
            // Adding the count before the modulo keeps negative values in range: with four titles,
            // stepping back from 0 gives (-1 + 4) % 4 = 3.
            newIndex = (newIndex + CurrentTitles.Count) % CurrentTitles.Count;
        }
        else
        {
            // Without wrapping, Loop jumps to the opposite end; otherwise the index stops at the
            // first or last title.
            if (newIndex >= CurrentTitles.Count)
            {
                newIndex = Loop ? 0 : CurrentTitles.Count - 1;
            }

            if (newIndex < 0)
            {
                newIndex = Loop ? CurrentTitles.Count - 1 : 0;
            }
        }

        CurrentIndex = newIndex;
        SetOptionDisplay(CurrentIndex);
    }
    
    public void SetOptionDisplay(int index)
    {
        if (CurrentTitles == null || CurrentTitles.Count == 0)
            return;

        // Indices past either end are clamped, and the arrow on that side is hidden, so with a
        // single title both arrows are hidden.
        CurrentIndex = index;
        
        if (CurrentIndex >= CurrentTitles.Count - 1)
        {
            CurrentIndex = CurrentTitles.Count - 1;

            if (IncrementOptionSprite != null)
                IncrementOptionSprite.enabled = false;

            if (IncrementOptionButton != null)
                IncrementOptionButton.gameObject.SetActive(false);
        }
        else
        {
            if (IncrementOptionSprite != null)
                IncrementOptionSprite.enabled = true;

            if (IncrementOptionButton != null)
                IncrementOptionButton.gameObject.SetActive(true);
        }

        if (CurrentIndex <= 0)
        {
            CurrentIndex = 0;

            if (DecrementOptionSprite != null)
                DecrementOptionSprite.enabled = false;

            if (DecrementOptionButton != null)
                DecrementOptionButton.gameObject.SetActive(false);
        }
        else
        {
            if (DecrementOptionSprite != null)
                DecrementOptionSprite.enabled = true;

            if (DecrementOptionButton != null)
                DecrementOptionButton.gameObject.SetActive(true);
        }

        // Listeners run before the label changes and can read CurrentIndex, which already holds
        // the new value.
        if (OnValueChanged != null)
        {
            for (int i = 0; i < OnValueChanged.Count; ++i)
                OnValueChanged[i].Execute();
        }

        // Set the text to describe the current state
        SetOptionDisplay(CurrentTitles[CurrentIndex]);
    }

    public void SetOptionDisplay( string text )
    {
        if( OptionLabel == null )
            return ;

        // The title is passed to the label's TextId rather than assigned as plain text.
        OptionLabel.TextId( text ) ;
    }

    public void GetCurrentSelection(ref string optionName, ref int index)
    {
        // The index is always written back, but optionName keeps its incoming value when there are
        // no titles or the index is out of range.
        index = CurrentIndex;
        if (CurrentTitles == null || CurrentIndex >= CurrentTitles.Count || CurrentIndex < 0)
            return;

        optionName = CurrentTitles[CurrentIndex];
    }

    public int GetCurrentSelectionIndex()
    {
        return CurrentIndex;
    }
}

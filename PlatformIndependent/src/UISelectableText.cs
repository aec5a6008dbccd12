/*
 * An input field whose text can be selected but not edited: each Update restores the label text
 * after the base update and resets value to it.
 */
using UnityEngine;

public class UISelectableText : UIInput
{
    protected override void OnSelect(bool isSelected)
    {
        if (isSelected)
        {
            value = label.text;
        }

        base.OnSelect(isSelected);
    }

    // Called every frame
    protected override void Update()
    {
        string curText = label.text;
        base.Update();
        label.text = curText;
        value = curText;
    }
}

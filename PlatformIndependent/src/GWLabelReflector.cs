/*
 * Mirrors a value watched by a property reflector into a UI label. It formats ints, floats and
 * strings, and can localize the text. The label is rewritten only when the reflector flags a
 * change, and the flag is then cleared. The check runs in Awake, Start and OnEnable and on every
 * frame.
 */
using UnityEngine;

public class GWLabelReflector : MonoBehaviour 
{
  public GWObjectPropertyReflector Reflector;

  public UILabel Label;

  public string LocalizationID = string.Empty;

  public bool TruncateFloat = false;

  public string FloatFormatString = "F1";

  public bool ReplaceIfUnderValue = false;
  /// <summary>
  /// When ReplaceIfUnderValue is set, int and float values below this threshold show ReplaceValue
  /// instead.
  /// </summary>
  public float ReplaceThreshold;
  public string ReplaceValue;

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
    if(Label == null)
    {
      return;
    }

    // Reflector has no null check, so it must be assigned whenever Label is.
    if(!Reflector.HasChanged)
    {
      return;
    }

    Reflector.HasChanged = false;
    Label.gameObject.SetActive(true);
    
    if(Reflector.PropType == typeof(int))
    {
      if(ReplaceIfUnderValue && Reflector.IntValue < ReplaceThreshold)
      {
				Label.TextId(ReplaceValue);      
      }      
      else if(string.IsNullOrEmpty(LocalizationID))
      {
				Label.TextId(LocalizationMgr.Inst.LocalizeInt(Reflector.IntValue));      
      }
      else
      {
				// With a LocalizationID, the raw int is passed as a parameter; without one, the
				// int is run through the localizer's number formatting.
				Label.TextId(LocalizationID, Reflector.IntValue.ToString());      
      }
    }
    else if(Reflector.PropType == typeof(float))
    {
      if(ReplaceIfUnderValue && Reflector.FloatValue < ReplaceThreshold)
      {
				Label.TextId(ReplaceValue);      
      }
      else
      {
        string msg = Reflector.FloatValue.ToString(FloatFormatString);
        
        if(TruncateFloat)
        {
          // Drops the last formatted character instead of rounding. Example: "F2" with 2.57 gives
          // "2.57" and then "2.5".
          msg = msg.Substring(0, msg.Length - 1);
        }

        if(string.IsNullOrEmpty(LocalizationID))
        {
				  Label.TextId(msg);      
        }
        else
        {
				  Label.TextId(LocalizationID, msg);      
        }      
      }
    }
    else
    {
      // Any type other than int or float is shown through StringValue.
      if(string.IsNullOrEmpty(LocalizationID))
      {
				Label.TextId(Reflector.StringValue);      
      }
      else
      {
				Label.TextId(LocalizationID, Reflector.StringValue);      
      }
    }
  }
}

/*
 * A draggable row that shows one named bonus source as gold, souls and XP percentages. EntryData
 * supplies a name and a callback that computes a BonusDataSet from the current user data.
 * CalculateAndSetupDisplay runs that callback, fills the labels and returns the set so the caller
 * can use the values. Missing values show as a grey dash, and positive ones show in gold.
 */
using UnityEngine;

public class BonusesEntry : GWButtonDraggable
{
    public UILabel NameLabel;
    public UILabel GoldLabel;
    public UILabel SoulsLabel;
    public UILabel XpLabel;

    public BonusesEntryData EntryData;

    public BonusDataSet CalculateAndSetupDisplay()
    {
        if( EntryData != null )
        {
            GWUserData userData = GWGameState.Inst.UserData;

            // A missing callback gives null, which shows all three columns as dashes.
            BonusDataSet dataSet = EntryData.ValueCallback != null ? EntryData.ValueCallback.Invoke( userData ) : null;
            SetupDisplayFromCalculatedValues( EntryData.Name, dataSet );

            return dataSet;
        }

        return null;
    }

    public void SetupDisplayFromCalculatedValues( string name, BonusDataSet calculatedData )
    {
        NameLabel.TextId( name );

        if( calculatedData != null )
        {
            SetLabelValueAndColor( GoldLabel, calculatedData.Gold );
            SetLabelValueAndColor( SoulsLabel, calculatedData.Souls );
            SetLabelValueAndColor( XpLabel, calculatedData.XP );
        }
        else
        {
            SetLabelValueAndColor( GoldLabel, null );
            SetLabelValueAndColor( SoulsLabel, null );
            SetLabelValueAndColor( XpLabel, null );
        }
    }

    public void SetLabelValueAndColor( UILabel label, int? amount )
    {
        Color grey = new Color32( 146, 157, 166, 255 );
        Color gold = new Color32( 248, 216, 39, 255 );
        // Zero, negative and missing amounts are grey. Only amounts above zero are gold.
        if( amount.HasValue && amount.Value > 0 )
        {
            label.color = gold;
        }
        else
        {
            label.color = grey;
        }

        // For example, 15 becomes "+15%" with a localised number, while null becomes "-".
        label.text = amount.HasValue ? string.Format( "+{0}%", HelperFunctions.LocalizeInt( amount.Value ) ) : "-";
    }

    public class BonusesEntryData
    {
        public string Name;
        public GetValueCallback ValueCallback;
    }

    public delegate BonusDataSet GetValueCallback( GWUserData userData );

    public class BonusDataSet
    {
        /// <summary>
        /// The values are nullable so a source can mark a resource as not applicable. That shows as
        /// a dash, which is different from a zero.
        /// </summary>
        public int? Gold;
        public int? Souls;
        public int? XP;
    }
}

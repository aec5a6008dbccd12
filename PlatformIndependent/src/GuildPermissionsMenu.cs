/*
 * Lists the title of each guild rank and highlights the player's own rank; both confirm and back
 * close it. A coroutine started on enable fills the labels. If any rank has different male and
 * female titles, the coroutine keeps alternating those labels between the two forms. Each one
 * fades out with a staggered delay, swaps its text and fades back in, and the next cycle waits
 * until every swap has happened.
 */
using System;
using System.Collections;
using UnityEngine;
using PlatformIndependent;

public class GuildPermissionsMenu : GWMenu
{
    public UILabel[] GuildRankLabels;
    public Color HighlightedLabelColor;
    public Color NonHighlightedLabelColor;

    public override bool OnControllerEvent( ControllerEvent controllerEvent )
    {
        if ( controllerEvent.IsConfirmButton || controllerEvent.IsBackButton )
        {
            // Confirm and back both leave the menu, and returning true stops the base handler from
            // also seeing the event.
            base.OnBackButtonEvent( null );
            return true;
        }
        return base.OnControllerEvent( controllerEvent );
    }

    void OnEnable()
    {
        StartCoroutine( CycleTitleTextAsync() );
    }

    protected IEnumerator CycleTitleTextAsync( float showTime = 3f, float fadeTime = 0.25f, float delayTime = 0.1f )
    {
        GWUserData userData = GWGameState.Inst.UserData;
        // Label i shows rank i, but the highlight test compares against i + 1. For example, a
        // GuildRank of 1 highlights label 0.
        int rank = userData.GuildRank;

        string[][] titleDisplays = new string[GuildRankLabels.Length][];
        // The gender value is used directly as the starting index into each label's titles. The
        // clamp below keeps it in range for labels that have only one title.
        int currentDisplay = userData.Gender;
        bool cyclingRequired = false;

        for( int i = 0; i < GuildRankLabels.Length; ++i )
        {
            string maleTitle = GWGameState.Inst.GuildData.GetGuildRankTitleName( i, Avatar.Genders.Male );
            string femaleTitle = GWGameState.Inst.GuildData.GetGuildRankTitleName( i, Avatar.Genders.Female );

            if ( !maleTitle.Equals( femaleTitle ) )
            {
                titleDisplays[i] = new string[2];
                titleDisplays[i][1] = femaleTitle;
                cyclingRequired = true;
            }
            else
            {
                titleDisplays[i] = new string[1];
            }

            titleDisplays[i][0] = maleTitle;

            // Example: with currentDisplay 1, a label with a single title clamps to index 0, while
            // a label with two titles shows the female title.
            GuildRankLabels[i].TextId( titleDisplays[i][Mathf.Clamp( currentDisplay, 0, titleDisplays[i].Length - 1 )] );
            GuildRankLabels[i].color = ( rank == ( i + 1 ) ? HighlightedLabelColor : NonHighlightedLabelColor );
        }

        if ( !cyclingRequired )
            yield break;
            
        // cache the WaitForSeconds yield instruction
        WaitForSeconds showWaitYield = new WaitForSeconds( showTime );

        while ( true )
        {
            // flip the display index
            currentDisplay = ( currentDisplay + 1 ) % 2;

            // wait for a while before we start fading
            yield return showWaitYield;

            // start the staggered fade-out
            int numFaded = 0;
            for ( int i = 0; i < GuildRankLabels.Length; ++i )
            {
                if ( titleDisplays[i].Length <= 1 )
                    continue;

                // This copies i so each fade callback captures its own label index instead of the
                // shared loop variable.
                int index = i;
                HelperFunctions.FadeWidget( GuildRankLabels[index], GuildRankLabels[index].alpha, 0f, fadeTime, numFaded * delayTime, 
                    null, () => { GuildRankLabels[index].TextId( titleDisplays[index][Mathf.Clamp( currentDisplay, 0, titleDisplays[index].Length - 1 )] );
                        HelperFunctions.FadeWidget( GuildRankLabels[index], GuildRankLabels[index].alpha, 1f, fadeTime, -1f, null, null, this );
                        // The counter drops once this label's text is swapped and its fade-in has
                        // started. The wait loop below then moves to the next cycle once every
                        // faded label has done this.
                        --numFaded;
                    }, this );

                ++numFaded;
            }

            // wait for the fades to complete
            while ( numFaded > 0 )
            {
                yield return null;
            }
        }
    }

}

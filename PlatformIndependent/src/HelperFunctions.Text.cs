using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Text helpers: numbers in the current language's format, localisation keys, time periods,
/// countdown labels and plain string tools. Localised text comes from LocalizationMgr.
/// </summary>
public static partial class HelperFunctions
{
  #region Numbers in the current language

  public static string LocalizeInt( this int value )
  {
    return LocalizationMgr.Inst.LocalizeInt( value );
  }

  public static string LocalizeFloat( this float value, char formatChar = '#', int decimalPlaces = 2 )
  {
    return LocalizationMgr.Inst.LocalizeFloat( value, formatChar, decimalPlaces );
  }

  public static string LocalizeDouble( double value, char formatChar = '#', int decimalPlaces = 2 )
  {
    return LocalizationMgr.Inst.LocalizeDouble( value, formatChar, decimalPlaces );
  }

  /// <summary>
  /// Positive numbers get a "+" sign; zero and negative numbers are shown as they are.
  /// </summary>
  public static string GetNumberWithPrefix( int value )
  {
    return value > 0 ? "+" + LocalizeInt( value ) : LocalizeInt( value );
  }

  #endregion

  #region Localisation keys

  public static string Localize( this string locId )
  {
    return LocalizationMgr.GetText( locId );
  }

  public static string GetText( this string locId )
  {
    return LocalizationMgr.GetText( locId );
  }

  public static string GetLocalizedTraitNameTag( string traitCode )
  {
    return string.Format( "[TRAIT_{0}]", traitCode.ToUpperInvariant() );
  }

  public static string GetLocalizedTraitDescTag( string traitCode )
  {
    return string.Format( "[TRAIT_{0}_DESC]", traitCode.ToUpperInvariant() );
  }

  public static string GetLocalizedClassName( string classCode )
  {
    return string.Format( "[HEROCLASS_{0}_NAME]", classCode );
  }

  public static string GetLocalizedTalentTreeName( string treeName )
  {
    return string.Format( "[TALENT_TREE_{0}_NAME]", treeName.ToUpperInvariant() );
  }

  /// <summary>
  /// The title and text keys of a spell help panel, e.g. "SILENCE" gives [SPELL_HELP_SILENCE] and
  /// [SPELL_HELP_SILENCE_DESC].
  /// </summary>
  public static void GetSpellHelpLocalizationStrings( string helpId, out string title, out string text )
  {
    string id = helpId.ToUpperInvariant();
    title = string.Format( "[SPELL_HELP_{0}]", id );
    text = string.Format( "[SPELL_HELP_{0}_DESC]", id );
  }

  /// <summary>
  /// Orders two codes by their localised names, built from keyFormat with the upper-cased code.
  /// </summary>
  public static int LocalizedTextComparer( string keyFormat, string a, string b )
  {
    string textA = LocalizationMgr.GetText( string.Format( keyFormat, ( a ?? string.Empty ).ToUpperInvariant() ) );
    string textB = LocalizationMgr.GetText( string.Format( keyFormat, ( b ?? string.Empty ).ToUpperInvariant() ) );
    CultureInfo culture = LocalizationMgr.Inst.Culture ?? CultureInfo.InvariantCulture;
    return string.Compare( textA, textB, false, culture );
  }

  public static string[] GetLocalizedStrings( ServerLocalizedString[] values )
  {
    if ( values == null )
      return new string[0];
    string[] result = new string[values.Length];
    for ( int i = 0; i < values.Length; i++ )
      result[i] = values[i] != null ? values[i].GetLocalisedString() : string.Empty;
    return result;
  }

  #endregion

  #region Time periods

  /// <summary>
  /// Only the largest whole unit, e.g. "2d", "5h", "12m" or "30s" in the current language.
  /// Negative spans count as zero.
  /// </summary>
  public static string TimeSpanToShortTimePeriodString( TimeSpan span )
  {
    if ( span < TimeSpan.Zero )
      span = TimeSpan.Zero;
    if ( span.TotalDays >= 1.0 )
      return LocalizationMgr.GetText( "[N_DAYS_SHORT]", LocalizeInt( (int)span.TotalDays ) );
    if ( span.TotalHours >= 1.0 )
      return LocalizationMgr.GetText( "[N_HOURS_SHORT]", LocalizeInt( span.Hours ) );
    if ( span.TotalMinutes >= 1.0 )
      return LocalizationMgr.GetText( "[N_MINUTES_SHORT]", LocalizeInt( span.Minutes ) );
    return LocalizationMgr.GetText( "[N_SECONDS_SHORT]", LocalizeInt( span.Seconds ) );
  }

  /// <summary>
  /// Every nonzero unit down to minutes, e.g. "1d 4h 30m"; under a minute the seconds are shown.
  /// </summary>
  public static string TimeSpanToAbbreviatedTimePeriodString( TimeSpan span )
  {
    if ( span < TimeSpan.Zero )
      span = TimeSpan.Zero;
    if ( span.TotalMinutes < 1.0 )
      return LocalizationMgr.GetText( "[N_SECONDS_SHORT]", LocalizeInt( span.Seconds ) );

    List<string> parts = new List<string>( 3 );
    int days = (int)span.TotalDays;
    if ( days > 0 )
      parts.Add( LocalizationMgr.GetText( "[N_DAYS_SHORT]", LocalizeInt( days ) ) );
    if ( span.Hours > 0 )
      parts.Add( LocalizationMgr.GetText( "[N_HOURS_SHORT]", LocalizeInt( span.Hours ) ) );
    if ( span.Minutes > 0 )
      parts.Add( LocalizationMgr.GetText( "[N_MINUTES_SHORT]", LocalizeInt( span.Minutes ) ) );
    return string.Join( " ", parts.ToArray() );
  }

  /// <summary>
  /// A period given in milliseconds, in the short form.
  /// </summary>
  public static string UTCTimePeriodToShortTimePeriodString( this long periodMilliseconds )
  {
    return TimeSpanToShortTimePeriodString( TimeSpan.FromMilliseconds( Math.Max( 0L, periodMilliseconds ) ) );
  }

  /// <summary>
  /// The time between a moment (epoch milliseconds) and the server's current time, in the short
  /// form, whichever of the two comes first.
  /// </summary>
  public static string UTCTimeToShortTimePeriodString( long utcMilliseconds )
  {
    long difference = Math.Abs( GWGameState.Inst.CurrentServerTime - utcMilliseconds );
    return UTCTimePeriodToShortTimePeriodString( difference );
  }

  /// <summary>
  /// Splits a span in milliseconds into whole days, hours and minutes; a negative span gives zeros.
  /// </summary>
  public static void GetTimeRemainingBreakdown( long milliseconds, out int days, out int hours, out int minutes )
  {
    TimeSpan span = TimeSpan.FromMilliseconds( Math.Max( 0L, milliseconds ) );
    days = (int)span.TotalDays;
    hours = span.Hours;
    minutes = span.Minutes;
  }

  /// <summary>
  /// Shows how long ago the given time was, as the chat and roster do.
  /// </summary>
  public static void GetServerTimeDifference( ref UILabel label, DateTime time )
  {
    if ( label == null )
      return;
    TimeSpan ago = GWGameState.Inst.ServerTime - time;
    if ( ago.Days > 0 )
      label.TextId( ago.Days > 1 ? "[ROSTER_DAYS_AGO]" : "[ROSTER_DAY_AGO]", ago.Days );
    else if ( ago.Hours > 0 )
      label.TextId( ago.Hours > 1 ? "[ROSTER_HOURS_AGO]" : "[ROSTER_HOUR_AGO]", ago.Hours );
    else if ( ago.Minutes > 1 )
      label.TextId( "[ROSTER_MINUTES_AGO]", ago.Minutes );
    else
      label.TextId( "[JUST_NOW]" );
  }

  /// <summary>
  /// True when the message time would show the same "time ago" text as the group's time: the
  /// same number of days, or of hours within the last day, or of minutes within the last hour,
  /// or both within the last two minutes.
  /// </summary>
  public static bool ShouldTimeBeGrouped( ref DateTime currentTime, ref DateTime groupTime, ref DateTime messageTime )
  {
    return GetTimeAgoBucket( currentTime - groupTime ) == GetTimeAgoBucket( currentTime - messageTime );
  }

  private static long GetTimeAgoBucket( TimeSpan ago )
  {
    if ( ago.Days > 0 )
      return 3000000L + ago.Days;
    if ( ago.Hours > 0 )
      return 2000000L + ago.Hours;
    if ( ago.Minutes > 1 )
      return 1000000L + ago.Minutes;
    return 0L;
  }

  #endregion

  #region Countdown labels

  /// <summary>
  /// Counts down to target once a second. A day or more left uses daysKey with days, hours and
  /// minutes; less uses hoursKey with hours, minutes and seconds. At the end the label shows
  /// finishedKey when one is given, finished is called and the countdown stops.
  /// </summary>
  public static IEnumerator SetStartsInLabel( UILabel label, DateTime target, string daysKey, string hoursKey,
    string finishedKey = null, Action finished = null )
  {
    while ( label != null )
    {
      TimeSpan remaining = target - GWGameState.Inst.ServerTime;
      if ( remaining <= TimeSpan.Zero )
      {
        if ( finishedKey != null )
          label.TextId( finishedKey );
        if ( finished != null )
          finished();
        yield break;
      }

      if ( remaining.TotalDays >= 1.0 )
        label.TextId( daysKey, (int)remaining.TotalDays, remaining.Hours, remaining.Minutes );
      else
        label.TextId( hoursKey, remaining.Hours, remaining.Minutes, remaining.Seconds );
      yield return WaitOneSecond;
    }
  }

  /// <summary>
  /// "Expires in" with the largest unit down to minutes, until "[OFFER_EXPIRED]".
  /// </summary>
  public static IEnumerator SetExpiresInLabel( UILabel label, DateTime expireTime )
  {
    while ( label != null )
    {
      TimeSpan remaining = expireTime - GWGameState.Inst.ServerTime;
      if ( remaining <= TimeSpan.Zero )
      {
        label.TextId( "[OFFER_EXPIRED]" );
        yield break;
      }

      if ( remaining.Days > 0 )
        label.TextId( "[EXPIRES_IN_DAYS]", remaining.Days );
      else if ( remaining.Hours > 0 )
        label.TextId( "[EXPIRES_IN_HOURS]", remaining.Hours );
      else
        label.TextId( "[EXPIRES_IN_MINUTES]", Mathf.Max( remaining.Minutes, 1 ) );
      yield return WaitOneSecond;
    }
  }

  /// <summary>
  /// "Sale ends in" with the largest unit, until "[EVENT_HAS_ENDED]".
  /// </summary>
  public static IEnumerator SetSaleEndsInLabel( UILabel label, DateTime saleEndTime )
  {
    while ( label != null )
    {
      TimeSpan remaining = saleEndTime - GWGameState.Inst.ServerTime;
      if ( remaining <= TimeSpan.Zero )
      {
        label.TextId( "[EVENT_HAS_ENDED]" );
        yield break;
      }

      if ( remaining.Days > 0 )
        label.TextId( "[SALE_ENDS_IN_DAYS]", remaining.Days );
      else if ( remaining.Hours > 0 )
        label.TextId( "[SALE_ENDS_IN_HOURS]", remaining.Hours );
      else if ( remaining.Minutes > 0 )
        label.TextId( "[SALE_ENDS_IN_MINUTES]", remaining.Minutes );
      else
        label.TextId( "[SALE_ENDS_IN_SECONDS]", remaining.Seconds );
      yield return WaitOneSecond;
    }
  }

  /// <summary>
  /// Days, hours and minutes left in "[EVENT_ENDS_IN]", until "[EVENT_HAS_ENDED]".
  /// </summary>
  public static IEnumerator SetTimeRemainingInLabel( UILabel label, DateTime endTime )
  {
    while ( label != null )
    {
      TimeSpan remaining = endTime - GWGameState.Inst.ServerTime;
      if ( remaining <= TimeSpan.Zero )
      {
        label.TextId( "[EVENT_HAS_ENDED]" );
        yield break;
      }

      label.TextId( "[EVENT_ENDS_IN]", (int)remaining.TotalDays, remaining.Hours, remaining.Minutes );
      yield return WaitOneSecond;
    }
  }

  /// <summary>
  /// The key with the time left in the short form; the last value shown is zero seconds.
  /// </summary>
  public static IEnumerator SetShortenedTimeRemainingLabel( UILabel label, DateTime endTime, string key )
  {
    while ( label != null )
    {
      TimeSpan remaining = endTime - GWGameState.Inst.ServerTime;
      label.TextId( key, TimeSpanToShortTimePeriodString( remaining ) );
      if ( remaining <= TimeSpan.Zero )
        yield break;
      yield return WaitOneSecond;
    }
  }

  /// <summary>
  /// The key with the time left in the abbreviated form, or the bare time when no key is given.
  /// At the end the label shows finishedKey when one is given.
  /// </summary>
  public static IEnumerator UpdateTimerLabel( UILabel label, DateTime endTime, string key = null, string finishedKey = null )
  {
    while ( label != null )
    {
      TimeSpan remaining = endTime - GWGameState.Inst.ServerTime;
      if ( remaining <= TimeSpan.Zero )
      {
        if ( finishedKey != null )
          label.TextId( finishedKey );
        else if ( key != null )
          label.TextId( key, TimeSpanToAbbreviatedTimePeriodString( TimeSpan.Zero ) );
        else
          label.text = TimeSpanToAbbreviatedTimePeriodString( TimeSpan.Zero );
        yield break;
      }

      string time = TimeSpanToAbbreviatedTimePeriodString( remaining );
      if ( key != null )
        label.TextId( key, time );
      else
        label.text = time;
      yield return WaitOneSecond;
    }
  }

  /// <summary>
  /// The time left as total hours, minutes and seconds (two digits each) in the given format, e.g.
  /// "{0}:{1}:{2}" gives "26:05:09". Calls finished once the time is up.
  /// </summary>
  public static IEnumerator SetTimerLabel( UILabel label, DateTime endTime, string format, Action finished )
  {
    while ( label != null )
    {
      TimeSpan remaining = endTime - GWGameState.Inst.ServerTime;
      if ( remaining < TimeSpan.Zero )
        remaining = TimeSpan.Zero;
      label.text = string.Format( format, ( (int)remaining.TotalHours ).ToString( "00" ),
        remaining.Minutes.ToString( "00" ), remaining.Seconds.ToString( "00" ) );
      if ( remaining == TimeSpan.Zero )
      {
        if ( finished != null )
          finished();
        yield break;
      }
      yield return WaitOneSecond;
    }
  }

  /// <summary>
  /// Time until the next daily energy refill, which comes with the next day start. The label is
  /// emptied when the event gives no energy per day or ends before the next refill.
  /// </summary>
  public static IEnumerator LiveEventsEnergyInLabel( UILabel label, DateTime eventEndTime, int energyPerDay, string key )
  {
    while ( label != null )
    {
      DateTime nextRefill = TimeUtil.EpochToDateTime( GWGameState.Inst.UserData.NextStartDayTime, true );
      if ( energyPerDay <= 0 || nextRefill >= eventEndTime )
      {
        label.text = string.Empty;
        yield break;
      }

      label.TextId( key, TimeSpanToAbbreviatedTimePeriodString( nextRefill - GWGameState.Inst.ServerTime ) );
      yield return WaitOneSecond;
    }
  }

  #endregion

  #region Plain strings

  private static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
  private static readonly string[] RomanNumerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

  /// <summary>
  /// Roman numerals, e.g. 14 gives "XIV"; 0 and negative numbers give an empty string.
  /// </summary>
  public static string ToRoman( int number )
  {
    StringBuilder builder = new StringBuilder();
    for ( int i = 0; i < RomanValues.Length && number > 0; i++ )
    {
      while ( number >= RomanValues[i] )
      {
        builder.Append( RomanNumerals[i] );
        number -= RomanValues[i];
      }
    }
    return builder.ToString();
  }

  /// <summary>
  /// Drops accents and other combining marks, e.g. "Élan" gives "Elan".
  /// </summary>
  public static string RemoveDiacritics( string text )
  {
    if ( string.IsNullOrEmpty( text ) )
      return text;
    string decomposed = text.Normalize( NormalizationForm.FormD );
    StringBuilder builder = new StringBuilder( decomposed.Length );
    for ( int i = 0; i < decomposed.Length; i++ )
    {
      if ( CharUnicodeInfo.GetUnicodeCategory( decomposed[i] ) != UnicodeCategory.NonSpacingMark )
        builder.Append( decomposed[i] );
    }
    return builder.ToString().Normalize( NormalizationForm.FormC );
  }

  public static string StripNonAlphanumericCharacters( string text )
  {
    if ( string.IsNullOrEmpty( text ) )
      return text;
    StringBuilder builder = new StringBuilder( text.Length );
    for ( int i = 0; i < text.Length; i++ )
    {
      if ( char.IsLetterOrDigit( text[i] ) )
        builder.Append( text[i] );
    }
    return builder.ToString();
  }

  private static readonly Regex EmailPattern = new Regex( @"^[^@\s]+@[^@\s]+\.[^@\s]+$" );

  /// <summary>
  /// One "@" with a name before it and a dotted domain after it, and no spaces.
  /// </summary>
  public static bool IsValidEmailAddress( string email )
  {
    return !string.IsNullOrEmpty( email ) && EmailPattern.IsMatch( email.Trim() );
  }

  /// <summary>
  /// Each character once, in first-seen order or sorted; whitespace can be left out.
  /// </summary>
  public static string FindUniqueCharactersInString( string text, bool sortResult, bool ignoreWhitespace )
  {
    if ( string.IsNullOrEmpty( text ) )
      return string.Empty;
    List<char> unique = new List<char>();
    HashSet<char> seen = new HashSet<char>();
    for ( int i = 0; i < text.Length; i++ )
    {
      char c = text[i];
      if ( ignoreWhitespace && char.IsWhiteSpace( c ) )
        continue;
      if ( seen.Add( c ) )
        unique.Add( c );
    }
    if ( sortResult )
      unique.Sort();
    return new string( unique.ToArray() );
  }

  /// <summary>
  /// The value of a query parameter in a URL or deep link, e.g. "menu" in
  /// "app://open?menu=shop&amp;tab=gems" gives "shop"; empty when the key is missing.
  /// </summary>
  public static string GetValueFromUrl( string url, string key )
  {
    if ( string.IsNullOrEmpty( url ) || string.IsNullOrEmpty( key ) )
      return string.Empty;
    int queryStart = url.IndexOf( '?' );
    string query = queryStart >= 0 ? url.Substring( queryStart + 1 ) : url;
    string[] pairs = query.Split( '&' );
    for ( int i = 0; i < pairs.Length; i++ )
    {
      int equals = pairs[i].IndexOf( '=' );
      string name = equals >= 0 ? pairs[i].Substring( 0, equals ) : pairs[i];
      if ( string.Equals( Uri.UnescapeDataString( name ), key, StringComparison.OrdinalIgnoreCase ) )
        return equals >= 0 ? Uri.UnescapeDataString( pairs[i].Substring( equals + 1 ).Replace( '+', ' ' ) ) : string.Empty;
    }
    return string.Empty;
  }

  /// <summary>
  /// Puts value in place of the number in a store price string, keeping its currency symbol and
  /// layout: "$4.99" with "9.98" gives "$9.98", "4,99 €" with "9,98" gives "9,98 €".
  /// </summary>
  public static string ExtractCurrencySymbolFromString( string priceString, string value )
  {
    if ( string.IsNullOrEmpty( priceString ) )
      return value;
    int first = -1;
    int last = -1;
    for ( int i = 0; i < priceString.Length; i++ )
    {
      if ( char.IsDigit( priceString[i] ) )
      {
        if ( first < 0 )
          first = i;
        last = i;
      }
    }
    if ( first < 0 )
      return value;
    return priceString.Substring( 0, first ) + value + priceString.Substring( last + 1 );
  }

  /// <summary>
  /// Players outside a guild have "none" or no guild name; they get "[NOT_IN_A_GUILD]".
  /// </summary>
  public static string FormatGuildName( string guildName )
  {
    if ( string.IsNullOrEmpty( guildName ) || guildName == "none" )
      return LocalizationMgr.GetText( "[NOT_IN_A_GUILD]" );
    return guildName;
  }

  public static string FormatChatMessage( NewChat.Message message )
  {
    Color textColor;
    return FormatChatMessage( message, out textColor );
  }

  /// <summary>
  /// The message in the colour of its type. System messages and announcements are localisation
  /// keys filled with their parameters and have no sender; players' messages are shown as typed,
  /// after the sender's name.
  /// </summary>
  public static string FormatChatMessage( NewChat.Message message, out Color textColor )
  {
    textColor = Color.white;
    if ( message == null )
      return string.Empty;

    textColor = Chat.GetFontColorForMessageType( message.Type );
    string body = message.Body ?? string.Empty;
    if ( message.IsSystemMessage() || message.IsAnnouncementMessage() || string.IsNullOrEmpty( message.Name ) )
    {
      if ( message.ParameterArray != null && message.ParameterArray.Length > 0 )
        body = LocalizationMgr.GetText( body, message.ParameterArray );
      else
        body = LocalizationMgr.GetText( body );
      return ColourString( textColor, body );
    }

    string sender = message.PrefixName + message.Name + message.SuffixName;
    return ColourString( textColor, sender, true ) + ": " + body;
  }

  #endregion
}

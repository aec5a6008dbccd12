/*
 * String helpers that cut a string up to a marker, split from the right with a cap on the number
 * of splits, and measure edit distance. Each method stands alone and shares no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class StringExtensionMethods
{
  /// <summary>
  /// The result keeps search and everything after it: "abc:def" with ":" gives ":def". With no
  /// match, the string is returned unchanged.
  /// </summary>
  public static String RemoveUpTo(this string _this, String search)
  {
    int index = _this.IndexOf(search);
    if (index != -1)
    {
      return _this.Remove(0, index);
    }
    return _this;
  }

  public static string[] RightSplit(this string _this, string delim, int maxsplit)
  {
    if (maxsplit == 0) 
    {
      return new string[] { _this };  // don't malloc a string array if I don't have to.
    }

    // Empty pieces are dropped, so doubled delimiters collapse into one when the leftover pieces
    // are rejoined.
    string[] all = _this.Split( new string[] { delim }, StringSplitOptions.RemoveEmptyEntries );
    
    int splits = 0;
    var rightSplits = new List<string>();
    var residual = string.Empty;
    
    // Walking from the right, the first maxsplit pieces become separate entries and the rest are
    // rejoined with delim into residual. For example, "a.b.c.d" with "." and 2 gives
    // ["a.b","c","d"].
    var allReversed = all.Reverse().ToArray();
    
    for (int i=0; i<allReversed.Count(); ++i)
    {
      if (splits >= maxsplit)
      {
        if (i == allReversed.Count() - 1)
        {
          residual = residual.Insert(0, allReversed[i]);
        }
        else
        {
          residual = residual.Insert(0, delim + allReversed[i]);
        }
      }
      else
      {
        rightSplits.Insert(0, allReversed[i]);
        ++splits;
      }
    }
    
    // residual always comes first, even when it is empty: "a.b" with maxsplit 5 gives
    // ["","a","b"].
    rightSplits.Insert(0, residual);
    
    return rightSplits.ToArray();
  }

  // Edit distance between two strings; lower means closer.
  public static int Closeness(this string _this, string other)
  {
    if (string.IsNullOrEmpty(_this))
    {
      if (string.IsNullOrEmpty(other))
      {
        return 0;
      }
      return other.Length;
    }

    if (string.IsNullOrEmpty(other))
    {
      return _this.Length;
    }

    int thisLength = _this.Length;
    int otherLength = other.Length;
    int[,] distances = new int[thisLength + 1, otherLength + 1];

    for (int i=0; i<=thisLength; ++i)
    {
      distances[i, 0] = i;
    }
    for (int j=0; j<=otherLength; ++j)
    {
      distances[0, j] = j;
    }

    for (int i=1; i<=thisLength; ++i)
    {
      for (int j=1; j<=otherLength; ++j)
      {
        // distances[i,j] holds the edit distance between the first i characters of _this and the
        // first j characters of other. For example, "kitten" to "sitting" gives 3.
        int cost = (other[j - 1] == _this[i - 1]) ? 0 : 1;
        int deletion = distances[i - 1, j] + 1;
        int insertion = distances[i, j - 1] + 1;
        int substitution = distances[i - 1, j - 1] + cost;
        distances[i, j] = Mathf.Min(Mathf.Min(deletion, insertion), substitution);
      }
    }

    return distances[thisLength, otherLength];
  }
}

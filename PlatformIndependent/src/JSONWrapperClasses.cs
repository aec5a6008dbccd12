/*
 * Json.NET converters for nullable-int collections. NullableIntDictionary reads a JSON object of
 * integer-keyed arrays by flattening its text and re-parsing the pieces, and writes each array
 * padded to at least four entries. NullableIntArray reads an array token by token, keeping nulls
 * in place, and writes by serializing the array to a string and emitting it raw.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class NullableIntDictionary : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Dictionary<string, int?[]>);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        Dictionary<string, int?[]> result = new Dictionary<string, int?[]>();

        JObject jsonObject = JObject.Load(reader);

        // Stripping quotes, braces, whitespace and '[' and then splitting on ']' leaves one piece
        // per entry: {"5":[1,null,3],"7":[2]} becomes 5:1,null,3],7:2], which splits into
        // 5:1,null,3 and ,7:2 and an empty piece; the empty piece fails the key parse and is
        // skipped.
        string dictionaryString = CleanString(jsonObject.ToString());
        string[] dictEntries = dictionaryString.Split(']');
        foreach (string dictEntry in dictEntries)
        {
            // Trimming drops the comma left from the previous entry and the colon becomes a
            // separator, so ,7:2 turns into the parts 7 and 2, giving key 7 with values [2].
            string dictEntryCleaned = dictEntry.Trim(',').Replace(":", ",");
            string[] dictEntryArray = dictEntryCleaned.Split(',');
            int key;
            // Entries whose key isn't an integer are skipped; null values are kept in place and
            // non-numeric values are dropped.
            if (int.TryParse(dictEntryArray[0], out key))
            {
                List<int?> values = new List<int?>();
                for (int i = 1; i < dictEntryArray.Length; i++)
                {
                    int value;
                    if (int.TryParse(dictEntryArray[i], out value))
                    {
                        values.Add(value);
                    }
                    else if (dictEntryArray[i] == "null")
                    {
                        values.Add(null);
                    }
                }
                // The key is re-stringified from the parsed integer, so "05" is stored as "5"; two
                // keys that parse to the same integer make Add throw.
                result.Add(key.ToString(), values.ToArray());
            }
        }

        return result;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        Dictionary<string, int?[]> dictionary = value as Dictionary<string, int?[]>;
        Dictionary<string, List<int?>> newDictionary = new Dictionary<string, List<int?>>();

        // convert the array into a list so we have access to add, it will always be the size of the original array (+any added elsewhere)
        foreach (string key in dictionary.Keys)
        {
            newDictionary.Add(key, new List<int?>());
            foreach (var val in dictionary[key])
            {
                newDictionary[key].Add(val);
            }
        }

        // Ensures all arrays have 4 elements
        foreach (string key in newDictionary.Keys)
        {
            // Pads shorter lists with nulls, so [1] is written as [1,null,null,null]; longer lists
            // keep every entry. Only list contents change here, not the dictionary, so enumerating
            // Keys stays valid.
            for (int i = newDictionary[key].Count; i < 4; i++)
            {
                newDictionary[key].Add(null);
            }
        }

        JObject model = JObject.FromObject(newDictionary, serializer);
        model.WriteTo(writer);
    }

    private string CleanString(string value)
    {
        string[] stringsToRemove = new string[]
        {
            "\"",
            "{",
            "}",
            "\r",
            "\n",
            " ",
            "["
        };
        foreach (string s in stringsToRemove)
        {
            value = value.Replace(s, string.Empty);
        }

        return value;
    }
}

public class NullableIntArray : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(int?[]);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        List<int?> values = new List<int?>();

        // Skips the opening bracket so the loop starts at the first element and stops at the
        // matching end bracket.
        if (reader.TokenType == JsonToken.StartArray)
        {
            reader.Read();
        }

        while (reader.TokenType != JsonToken.EndArray)
        {
            if (reader.TokenType != JsonToken.EndArray)
            {
                int? value = null;
                if (reader.Value != null)
                {
                    // Convert.ToInt32 turns the reader's numeric value into an int; a number
                    // outside the int range throws OverflowException.
                    value = Convert.ToInt32(reader.Value);
                }
                values.Add(value);
            }
            reader.Read();
        }

        return values.ToArray();
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        int?[] nullableIntArray = value as int?[];

        //this prevents exception "Token Null is not valid for Relative paths."
        string serialized = JsonConvert.SerializeObject(nullableIntArray, Formatting.None);
        writer.WriteRawValue(serialized);
    }
}

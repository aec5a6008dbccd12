using System;
using UnityEngine;

[Serializable]
public class StatsData
{
    private int Random = -1;
    
    protected static int GetCRC(string str)
    {
        int hash = 0;
        foreach (char c in str)
        {
            int val = c;
            // 32-127 are the only printable ascii characters with text, so I'm ignoring the others
            if (val >= 32 && val < 128)
                hash += val;
        }
        return hash;
    }

    public string Encode()
    {
        if (Random < 0)
        {
            Random = Mathf.RoundToInt(UnityEngine.Random.value * 10000);
        }

        // json it
        string jsonStr = GWJson.SerializeObject(this, false);
        Debug.Log(jsonStr);

        // Here we are mapping the data string onto a random alphabet to mask it a little more
        string chars = " p_3JCE:d^1g,L}(e7OI{f@A0R;qmF4=SY'h+ZTM.W]G5>U*w2bij$&y?sHN\"lX)-K!BxQ8%6Dvaon[#tu9Vzc</rPk";
        string orgAlpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz!@#$%^&*()_+-={}[]:;,./<>? '\"";
        int[] map = new int[256];
        
        for (var i = 0; i < 256; i++)
            map[i] = i;

        for (var i = 0; i < orgAlpha.Length; i++)
            map[orgAlpha[i]] = chars[i];
        
        string outStr = string.Empty;

        for (var i = 0; i < jsonStr.Length; i++)
            outStr += (char)map[jsonStr[i]];

        Debug.Log(outStr);

        return outStr;
    }

    // retrieves the CRC the given StatsData
    public static int GetStatsCRC(GWUserData userData, string dataStr)
    {
        // get player modifying data string to reduce format string exploits
        string playerStr = userData.NameCode + userData.Gems.ToString() + userData.Gold.ToString();

        // do CRC on each string
        int playerCRC = GetCRC(playerStr);
        int dataCRC = GetCRC(dataStr);

        // combine CRCs with xor and return
        return dataCRC ^ playerCRC;
    }
}

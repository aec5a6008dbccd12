using System;
using UnityEngine;

namespace Port
{
    public class Utilities
    {
        public static string GenerateRandomString(int strlen = 10)
        {
            string text = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // range is not used; Random.Range with int bounds excludes the upper bound, so
            // indexing by text.Length stays in range.
            int range = text.Length - 1;

            string randStr = string.Empty;
            for (int i = 0; i < strlen; ++i)
            {
                randStr += text[UnityEngine.Random.Range(0, text.Length)];
            }
            return randStr;
        }
    }

}

using System;
using UnityEngine;

namespace Port
{
    public class Utilities
    {
        public static string GenerateRandomString(int strlen = 10)
        {
            string characters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // range is not used; Random.Range with int bounds excludes the upper bound, so
            // indexing by characters.Length stays in range.
            int range = characters.Length - 1;

            string randStr = string.Empty;
            for (int i = 0; i < strlen; ++i)
            {
                randStr += characters[UnityEngine.Random.Range(0, characters.Length)];
            }
            return randStr;
        }
    }

}

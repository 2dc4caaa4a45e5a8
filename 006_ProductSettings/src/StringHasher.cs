/*
 * Hashes a string by XOR-ing each UTF-16 char into a running value, then multiplying by a
 * constant; null yields 0.
 */
using System;

sealed class StringHasher
{
    static internal UInt32 ComputeStringHash(string s)
    {
        UInt32 hash = 0;
        if (s != null)
        {
            hash = 2166136261;
            for (int i = 0; i < s.Length; i++)
            {
                hash = (s[i] ^ hash) * 16777619;
            }
        }

        return hash;
    }
}

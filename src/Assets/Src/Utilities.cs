/*
 * Converts a value with Convert.ToUInt32 and returns 0 whenever that throws, for example on a
 * negative number or a non-numeric string.
 */
using System;
using UnityEngine;

namespace Assets.Src
{
    public static class Utilities
    {
        public static UInt32 ConvertToUInt32OrDefault(object value)
        {
            try
            {
                return Convert.ToUInt32(value);
            }
            catch
            {
                return 0;
            }
        }
    } 
}

/*
 * Extension helpers that turn values into text. They cover a counted listing of any sequence,
 * conversion between integers and letter codes, a letters-only check, and a quoted list of Element
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeometryLib;

namespace LibraLib
{
    public static class StringRoutines
    {
        #region CHARACTERS

        /// <summary>
        /// These are static fields, not constants, so code can reassign them.
        /// </summary>
        public static char INVERSE = '\\', INTER = '⋂', UNION = '⋃', 
            VOID = '∅', FULL = 'Ω', MULTIPLICATION = '×', INFINITY =  '∞'; 

        #endregion

        #region ENUMERABLES

        /// <summary>
        /// Counts the sequence with Count() and then walks it again. For example, {1, 2} gives "2
        /// items: {1, 2}".
        /// </summary>
        public static string ToDetailedString<T>(this IEnumerable<T> list)
        {
            string output = list.Count().ToString() + " items: {";
            bool first = true;
            foreach (var i in list)
            {
                output += (first ? "" : ", ") + i.ToString();
                if (first) first = false;
            }
            output += "}";
            return output;
        }

        #endregion

        #region TO ALPHANUMERIC

        public static string ToAlphabetic(this int number)
        {
            string result = "";
            // The value is shifted by one so that 0 maps to "A". Tracing 26: val becomes 27 and
            // mod is 0, giving "A"; val then becomes 1, giving another "A", for "AA".
            var val = number + 1; // to avoid 0. letter = the alphabet and number correspond
            while (val > 0)
            {
                var mod = (val - 1) % 26;
                result =  (char)(65 + mod) + result;
                val = (val - mod) / 26;
            }
            return result;
        }

        public static int ToNumeric(this string text)
        {
            var number = 0;
            var chars = text.ToCharArray();
            for (var  i = 0; i < chars.Length; i++)
            {
                // Letters are read from right to left with A as 0, and each is weighted by
                // AlgebraRoutines.Pow(26, i).
                var alphabeticIndx = char.ToUpper(chars[chars.Length - i - 1]) - 65;
                number += alphabeticIndx * AlgebraRoutines.Pow(26, i);
            }
            return number;
          
        }

        /// <summary>
        /// Case is ignored, and an empty string returns true.
        /// </summary>
        public static bool IsAlphabetic(this string text)
        {
            var chars = text.ToUpper().ToCharArray();
            for(int i = 0; i < chars.Length; i++)
                if (chars[i] < 'A' || chars[i] > 'Z') return false;
            return true;
        }

        #endregion

        #region TO STRING

        public static string ToSummaryString(this IEnumerable<Element> collection)
        {
            string nameString = "";
            foreach (var e in collection) nameString += "'" + e.Name + "',";
            // TrimEnd drops the trailing comma, so "'a','b'," becomes "'a','b'". An empty
            // collection gives "empty".
            nameString = string.IsNullOrEmpty(nameString) ? "empty" : nameString.TrimEnd(nameString[nameString.Length - 1]);
            return nameString;
        }
        #endregion
    }
}

/*
 * Static string checks that each return false for a null string, and otherwise test inclusive
 * length bounds, forbidden characters, an allowed Unicode range or the final character. They share
 * no state and can be called in any order.
 */
using System;

using System.Text.RegularExpressions;

namespace NorviLia
{
    public class ECStringSupport
    {
        /// <summary>
        /// Applies the inclusive length bounds first, then the same forbidden-character test as
        /// CheckStringNGChars.
        /// </summary>
        public static bool CheckStringLengthNGChars(string szString, Int32 iMinLength, Int32 iMaxLength, string szNGChars)
        {
            char[] work;

            if (null == szString)
            {
                return false;
            }

            if (iMinLength > szString.Length)
            {
                return false;
            }

            if (iMaxLength < szString.Length)
            {
                return false;
            }

            if (string.Empty != szNGChars)
            {
                work = szNGChars.ToCharArray();

                // Splitting with a limit of 2 gives two pieces exactly when any listed character
                // occurs, for example "ab" with "b" yields "a" and "", so the string is rejected.
                if (2 <= szString.Split(work, 2).Length)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool CheckStringLengthUnicode(string szString, Int32 iMinLength, Int32 iMaxLength, Int32 iMinUnicode, Int32 iMaxUnicode)
        {
            string workStr = "";				// 文字列
            Regex rx;
			
            if (null == szString)
            {
                return false;
            }
			
            if (iMinLength > szString.Length)
            {
                return false;
            }
			
            if (iMaxLength < szString.Length)
            {
                return false;
            }

            // 検索パターン
            rx = new Regex(@"[^\u" + iMinUnicode.ToString("X").PadLeft(4, '0') + @"-\u" + iMaxUnicode.ToString("X").PadLeft(4, '0') + @"]");

            if (rx.IsMatch(szString) == true)
            {
    	        return false;
            }
			
	        return true;
        }

        public static bool CheckStringNGChars(string szString, string szNGChars)
        {
            char[] work;

            if (null == szString)
            {
                return false;
            }

            // An empty forbidden list skips the test, so any non-null string passes.
            if (string.Empty != szNGChars)
            {
                work = szNGChars.ToCharArray();

                if (2 <= szString.Split(work, 2).Length)
                {
                    return false;
                }
            }

            return true;
        }


        public static bool CheckStringEndNGChars(string szString, string szNGChars)
        {
            char[] work;
            int i;

            if (null == szString)
            {
                return false;
            }

            // An empty string has no last character and passes.
            if (string.Empty != szNGChars && 0 < szString.Length)
            {
                work = szNGChars.ToCharArray();

                for (i = 0; i < work.Length; i++)
                {
                    // Compares each forbidden character with the final character only, so "abc."
                    // with "." returns false.
                    if (work[i].ToString() == szString.Substring(szString.Length - 1, 1))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}

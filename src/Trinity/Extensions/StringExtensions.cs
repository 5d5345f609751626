/*
 * Turns a dotted version into one digit string by zero-padding every group after the first to
 * requiredPlaceholderDigits, then appending all-zero groups up to requiredDigitGroups.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

namespace Trinity.Extensions {
    public static class StringExtensions {

        public static string ToNumericVersionString(this string str, int requiredPlaceholderDigits, int requiredDigitGroups) {

            StringBuilder sb = new StringBuilder(requiredPlaceholderDigits * requiredDigitGroups);
            List<string> split = new List<string>(str.Split('.'));
            sb.Append(split[0]);

            for (Int32 i=1; i<split.Count; i++) {
                Int32 iCurrentDigits = split[i].Length;
                for (Int32 j=iCurrentDigits ; j<requiredPlaceholderDigits; j++) {
                    sb.Append('0');
                }
                sb.Append(split[i]);
            }

            // requiredDigitGroups counts the first group too: "1.2.3" with 2 digits and 4 groups
            // gives "1" + "02" + "03" + "00" = "1020300". A group longer than the width is kept
            // whole.
            for (Int32 i = split.Count; i < requiredDigitGroups; ++i) {
                for (int j = 0; j < requiredPlaceholderDigits; ++j) {
                    sb.Append('0');
                }
            }

            return sb.ToString();
        }
    }
}

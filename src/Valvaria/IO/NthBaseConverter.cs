/*
 * Builds converters between integers and digit strings in a base set by a list of digit symbols,
 * where each symbol's index is its digit value and the list length is the base. Both factory
 * methods capture the symbol list once and return lambdas that can be called repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvaria.IO
{
    public class NthBaseConverter
    {
        /// <summary>
        /// 与えられたn進法の文字一覧の0が含まれた10進法数の文字列をn進法の値に変換するメソッドを作成する
        /// </summary>
        /// <param name="definedCharacters"></param>
        /// <returns></returns>
        public static Func<int, string> CreateConverterFromDecimal(IEnumerable<string> definedCharacters)
        {
            var characters = definedCharacters.ToArray();
            // Example with symbols 0..9, A..F: 255 gives remainder 15 and quotient 15, which is
            // below 16, so the result is "F" + "F" = "FF"; 16 gives "1" + "0"; 0 gives just "0"
            // because a zero leading digit is left out.
            return (int decimalValue) =>
            {
                var converted = string.Empty;
                var nthBase = characters.Length;
                var remainders = new List<int>();
                var formatableValue = decimalValue;
                do
                {
                    // 変換した値
                    var calculatedValue = formatableValue / nthBase;
                    // 余り
                    var remainder = formatableValue % nthBase;
                    // 余りは下位の桁から順に求まるのでリストの先頭に向かってn進数の算出のため格納
                    remainders.Insert(0, remainder);
                    // 次のn進数の算出のための10進数の値を格納
                    formatableValue = calculatedValue;
                } while (nthBase <= formatableValue);
                // n進法では10進法数の0を超えた値の場合は1、0以外の場合はn進法の値を配置する
                converted += formatableValue > 0 ? characters[formatableValue] : "";
                // n進法数の値を作成する
                foreach (var calculated in remainders)
                {
                    converted += characters[calculated];
                }
                return converted;
            };
        }
        /// <summary>
        /// 与えられたn進法の文字一覧からn進法の値から0が付加された10進法数に変換するメソッドを作成する
        /// </summary>
        /// <param name="definedCharacters"></param>
        /// <returns></returns>
        public static Func<string, int> CreateConverterToDecimal(IEnumerable<string> definedCharacters)
        {
            var characters = definedCharacters.ToArray();
            // Symbols are the keys, so ToDictionary throws when the list contains the same symbol
            // twice.
            var conversionTable = definedCharacters.Select((definedCharacter, index) => new { index, definedCharacter }).ToDictionary(obj => obj.definedCharacter, obj => obj.index);
            return (string nthBaseValue) =>
            {
                var decimalValue = 0;
                var nthBase = characters.Length;
                var valueLiterals = nthBaseValue.Length;
                // Each input character is looked up as a one-character string, so only
                // single-character symbols can match; this loop covers every digit except the
                // last.
                for (var i = 0; i < valueLiterals - 1; i++)
                {
                    // 計算するn進法の文字に対する10進数の値を算出
                    var decimalNumberFromCharacter = conversionTable[nthBaseValue[i].ToString()];
                    // 10のべき乗数部分の算出
                    var powerOfTenAfterNthBase = nthBase;
                    // Multiplies in the base len - 2 - i more times, leaving base^(len - 1 - i)
                    // for position i. Example: "FF" in base 16 gives 15 * 16 + 15 = 255.
                    for (var j = i + 1; j < valueLiterals - 1; j++)
                    {
                        powerOfTenAfterNthBase *= nthBase;
                    }
                    decimalValue += decimalNumberFromCharacter * powerOfTenAfterNthBase;
                }
                // The last digit has weight 1, which is why the loop above stops one short.
                decimalValue += conversionTable[nthBaseValue[valueLiterals - 1].ToString()];
                return decimalValue;
            };
        }
    }
}

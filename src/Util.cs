using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace jp.norvazo.tercerog.mdk
{
    /// <summary>
    ///  <para>汎用処理のユーティリティクラス。</para>
    /// </summary>
    /// <remarks>
    /// 汎用処理のユーティリティクラス。
    /// </remarks>
    public static class Util
    {
        /// <summary>
        /// <para>文字のエスケープ変換を行う</para>
        /// </summary>
        /// <param name="value">対象文字</param>
        /// <returns>エスケープ変換後の文字</returns>
        public static string ValueScape(string value)
        {
            //ダブルクオートのエスケープ変換
            value = value.Replace(Constants.DquoteChar, Constants.DquoteCharEscape);
            //アンパサンドのエスケープ変換
            value = value.Replace(Constants.ParamUniteChar, Constants.ParamUniteCharEscape);

            return value;
        }

        /// <summary>
        ///  <para>NULLもしくは空文字かを判定する</para>
        /// </summary>
        /// <param name="obj">判定対象</param>
        /// <returns>判定結果(NULLもしくは空文字であれば true)</returns>
        /// <remarks>
        /// NULLもしくは空文字かを判定する。<br/>
        /// </remarks>
        public static bool IsNull(object obj)
        {
            if (obj == null)
            {
                return true;
            }
            if (obj is string)
            {
                // Only null and the empty string count as null. Whitespace-only strings and
                // non-string objects are treated as values.
                if (((string)obj).Length == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///  <para>ダイナミック文字列の置換を行う（置き換え対象の文字列中に含まれる formatを配列内の要素に置き換える)とする</para><br/>
        /// </summary>
        /// <param name="message">格納している文言</param>
        /// <param name="replaceStr">置き換える文字</param>
        /// <returns>格納している文言</returns>
        /// <remarks>
        /// ダイナミック文字列の置換を行う（置き換え対象の "{x}" の文字列中に含まれる formatを配列内の要素に置き換える)とする。<br/>
        /// </remarks>
        public static string Replace(string message, string[] replaceStr)
        {
            if (replaceStr == null || replaceStr.Length == 0)
            {
                return message;
            }

            for (int i = 0; i < replaceStr.Length; i++)
            {
                // Placeholders are numbered by array index. {0} takes element 0, and an index with
                // no matching element is left as it is. For example, "a{0}b{1}" with ["X"] gives
                // "aXb{1}".
                message = message.Replace("{" + i + "}", replaceStr[i]);
            }

            return message;
        }

        /// <summary>
        /// <para>文字列が数値かを判定する</para>
        /// </summary>
        /// <param name="stTarget">文字列</param>
        /// <returns>値が数値でるか否か true:数値である　false：数値でない</returns>
        /// <remarks>
        /// 文字列が数値かを判定します。<br/>
        /// </remarks>
        public static bool IsNumeric(string stTarget)
        {
            Double dNum;
            // NumberStyles.Any with the current culture accepts signs, thousands separators,
            // currency symbols and exponents. For example, "1,000" is numeric where the culture
            // uses "," for grouping.
            return Double.TryParse(stTarget, NumberStyles.Any, null, out dNum);
        }

        /// <summary>
        /// <para>オブジェクトが数値かを判定する</para>
        /// </summary>
        /// <param name="oTarget">オブジェクトの値</param>
        /// <returns>値が数値でるか否か true:数値である　false：数値でない</returns>
        /// <remarks>
        /// オブジェクトが数値かを判定します。<br/>
        /// </remarks>
        public static bool IsNumeric(object oTarget)
        {
            // A null argument throws here, because ToString is called before the numeric check.
            return IsNumeric(oTarget.ToString());
        }

        /// <summary>
        ///  <para>送信日を取得する</para>
        /// </summary>
        /// <returns>フォーマット後の送信日</returns>
        /// <remarks>
        /// 送信日を取得します。
        /// </remarks>
        public static string GetSysDate()
        {
            DateTime oDate = DateTime.Now;
            // DateTime.Now converted to UTC gives the same instant as UtcNow, formatted to
            // milliseconds as yyyyMMddHHmmssfff.
            return oDate.ToUniversalTime().ToString(Constants.RequestDateFormat);
        }

        /// <summary>
        ///  <para>引数文字列をBase64URLSafe範囲の文字でエンコードして返す</para>
        /// </summary>
        /// <param name="original">エンコード前文字</param>
        /// <returns>エンコード後文字</returns>
        /// <remarks>
        /// 引数文字列をBase64URLSafe範囲の文字でエンコードして返す。<br/>
        /// 使用する文字は、URL/ファイル名として使用可能なことが保証されているセットであり、
        /// 広く使われている標準のBase64とは一部異なるため、この関数で行われたエンコードの結果は
        /// 他のライブラリ等でデコードできるとは限らない。<br/>
        /// </remarks>
        public static string ToBase64(string original)
        {
            // Standard Base64 over UTF-8 bytes, with "/" changed to "-", "+" to "_" and "=" to
            // "*". For example, "ab" gives "YWI=" and then "YWI*". The "-" and "_" assignments are
            // swapped compared with the common URL-safe alphabet.
            return Convert.ToBase64String(Encoding.GetEncoding(Constants.ParamaterEncoding).GetBytes(original)).Replace("/", "-").Replace("+", "_").Replace("=", "*");
        }

        /// <summary>
        ///  <para>引数BYTE配列をBase64URLSafe範囲の文字でエンコードして返す</para>
        /// </summary>
        /// <param name="original">エンコード前文字</param>
        /// <returns>エンコード後文字</returns>
        /// <remarks>
        /// 引数BYTE配列をBase64URLSafe範囲の文字でエンコードして返す。<br/>
        /// 使用する文字は、URL/ファイル名として使用可能なことが保証されているセットであり、
        /// 広く使われている標準のBase64とは一部異なるため、この関数で行われたエンコードの結果は
        /// 他のライブラリ等でデコードできるとは限らない。<br/>
        /// </remarks>
        public static string ToBase64(byte[] original)
        {
            // Uses the same character mapping as the string overload, so the output can be read
            // back by FromBase64.
            return Convert.ToBase64String(original).Replace("/", "-").Replace("+", "_").Replace("=", "*");
        }

        /// <summary>
        ///  <para>Base64URLSafe形式の文字列をデコードして返す</para>
        /// </summary>
        /// <param name="original">デコード前文字</param>
        /// <returns>デコード後BYTE配列</returns>
        /// <remarks>
        /// Base64URLSafe形式の文字列をデコードして返す。<br/>
        /// 使用する文字は、URL/ファイル名として使用可能なことが保証されているセットであり、
        /// 広く使われている標準のBase64とは一部異なるため、この関数で行われたデコードは、
        /// 他のライブラリ等でエンコードされた文字列を正しくデコードできるとは限らない。
        /// </remarks>
        public static byte[] FromBase64(string original)
        {
            // Reverses the mapping used by ToBase64. The input must use "*" padding, and a
            // standard Base64 string containing "-" or "_" would be misread.
            original = original.Replace("*", "=");
            original = original.Replace("_", "+");
            original = original.Replace("-", "/");
            return Convert.FromBase64String(original);
        }

        /// <summary>
        ///  <para>引数から改行を削除する</para>
        /// </summary>
        /// <param name="original">変換文字列</param>
        /// <returns>処理結果</returns>
        /// <remarks>
        /// 引数から改行を削除する。
        /// </remarks>
        public static string DeleteReturn(string original)
        {
            // "\r\n" is removed before "\n", and a lone "\r" is left in place.
            return original.Replace("\r\n", "").Replace("\n", "");
        }
        
        /// <summary>
        /// 送信URLが正規表現のパターンに一致するか否かのチェック
        /// </summary>
        /// <param name="value">送信URL</param>
        /// <param name="pattern">正規のパターン</param>
        /// <returns>送信URLが正規の場合true,それ以外はfalse</returns>
        public static bool checkHostFormat(string value, Regex pattern)
        {
            return isURL(value, pattern);
        }
        
        /// <summary>
        /// 送信URLが正規表現のパターンに一致するか否かのチェック
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="pattern">正規のパターン</param>
        /// <returns>送信URLが正規の場合true,それ以外はfalse</returns>
        public static bool isURL(String url, Regex pattern)
        {
            // Match succeeds on any substring match, so the pattern needs anchors if the whole URL
            // must match.
            return pattern.Match(url).Success;
        }

        /// <summary>
        /// Compares a computed digest with a posted one in a time that does not depend on where they
        /// first differ, so a caller cannot learn a valid digest from response times.
        /// </summary>
        internal static bool FixedTimeEquals(string expected, string actual)
        {
            if (actual == null)
            {
                return false;
            }
            var diff = expected.Length ^ actual.Length;
            for (var i = 0; i < expected.Length && i < actual.Length; i++)
            {
                diff |= expected[i] ^ actual[i];
            }
            return diff == 0;
        }
    }
}

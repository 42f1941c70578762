/*
 * Runs a regular expression once against a string and returns the text captured by each named
 * group, keyed by group name, or null when nothing matches.
 */
namespace pelreria.MyCommon {
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public static class MyRegex {
        /// <summary>
        /// 名前付きグループの名前とキャプチャした文字列の一覧を返す
        /// 一致しない場合はnull
        /// </summary>
        /// <param name="pattern">名前付きグループを含む正規表現</param>
        /// <param name="input">対象の文字列</param>
        /// <returns></returns>
        public static Dictionary<string, string> MatchNamedCaptures( string pattern, string input ) {
            var regex = new Regex( pattern );
            var m = regex.Match( input );
            if (!m.Success) {
                return null;
            }

            var captures = new Dictionary<string, string>();
            foreach (var name in regex.GetGroupNames()) {
                // Unnamed groups are listed under their numbers.
                if (char.IsDigit( name[0] )) continue;
                // A named group that took no part in the match still gets an entry, with an empty
                // string as its value.
                captures.Add( name, m.Groups[name].Value );
            }
            return captures;
        }
    }
}

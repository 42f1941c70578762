/*
 * Static helpers for WinForms code: design-mode detection, HTML attribute parsing,
 * reflection-based property accessors, RGB string conversion, wrap-around counter arithmetic,
 * filename character substitution and asynchronous launching of a child process.
 * InvokeProcessAsync returns a task that the process's Exited event completes with the exit code.
 * It streams redirected output to IProgress reporters in chunks from background tasks, and
 * forwards each StandardInputWriter.SetStr call to the child's standard input. ResolveLoopNext and
 * ResolveLoopCount share one formula, and MasterSlaveResolver combines them so that a slave
 * counter advances by the number of times the master wrapped.
 */
namespace pelreria.MyCommon {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq.Expressions;
    using System.Text;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    public static class Tool {
        /// <summary>
        /// Returns true when any one of three checks holds. Either the license manager reports
        /// design time, or the host process is named devenv or vcsexpress (compared in upper case),
        /// or the app domain is named DefaultDomain.
        /// </summary>
        public static bool IsDesignMode( this Control ctrl ) {
            bool isDesignMode = false;
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) {
                isDesignMode = true;
            } else if (Process.GetCurrentProcess().ProcessName.ToUpper().Equals("DEVENV") || Process.GetCurrentProcess().ProcessName.ToUpper().Equals("VCSEXPRESS")) {
                isDesignMode = true;
            } else if (AppDomain.CurrentDomain.FriendlyName == "DefaultDomain") {
                isDesignMode = true;
            }
            return isDesignMode;
        }

        /// <summary>
        /// html要素から属性一覧を取り出す
        /// </summary>
        /// <param name="s">属性文字列。 *****属性名="値" *****属性名="値" ...の形式であること</param>
        /// <returns></returns>
        public static Dictionary<string, string> ExtractAttributes( string s ) {
            const string attributeRegex = @"(?<attribute>[^=\s]+?)=""(?<value>.+?)""";
            // 属性名と値を取り出す
            var attributes = new Dictionary<string, string>();
            // Each match is a name="value" pair with the shortest quoted value, so a="1" b="2"
            // gives {a: 1, b: 2}. Unquoted values are skipped, and a repeated attribute name makes
            // Dictionary.Add throw ArgumentException.
            foreach (Match m in Regex.Matches( s, attributeRegex, RegexOptions.Compiled | RegexOptions.IgnoreCase )) {
                var attr = m.Groups["attribute"].Value;
                var value = m.Groups["value"].Value;
                attributes.Add( attr, value );
            }
            return attributes;
        }

        public static string GetName<T>( Expression<Func<T>> e ) {
            // Only a member-access body works. GetName(() => x.Count) returns "Count", while any
            // other kind of expression makes this cast throw InvalidCastException.
            var member = (MemberExpression)e.Body;
            return member.Member.Name;
        }


        /// <summary>
        /// 色をRGBの文字列に変換する
        /// </summary>
        /// <param name="color"></param>
        /// <param name="strR"></param>
        /// <param name="strG"></param>
        /// <param name="strB"></param>
        public static void Color2RGB( Color color, out string strR, out string strG, out string strB ) {
            strR = Convert.ToString( color.R, 10 );
            strG = Convert.ToString( color.G, 10 );
            strB = Convert.ToString( color.B, 10 );
        }

        public static bool RGB2Color( string strR, string strG, string strB, out Color color ) {
            int r, g, b;
            if (int.TryParse( strR, out r ) && int.TryParse( strG, out g ) && int.TryParse( strB, out b )) {
                // Color.FromArgb throws ArgumentException when a parsed value lies outside 0 to
                // 255. Only a failed parse takes the false branch that sets White.
                color = Color.FromArgb( r, g, b );
                return true;
            } else {
                color = Color.White;
                return false;
            }
        }

        /// <summary>
        /// プロパティに設定するデリゲートを生成する
        /// 戻り値がnullの場合は失敗（プロパティがない、プロパティの型が異なる など）
        /// 使用例 CreatePropertySetDelegate&lt;int&gt;(control, "Value");
        /// </summary>
        /// <typeparam name="TValue">クラスのプロパティの型</typeparam>
        /// <param name="obj">対象のインスタンス</param>
        /// <param name="propertyName">プロパティ名</param>
        /// <returns>プロパティのset関数のデリゲート</returns>
        public static Action<TValue> CreatePropertySetDelegate<TValue>( this object obj , string propertyName ) {
            // Binds to the accessor method set_ plus the name on obj's runtime type. Because
            // throwOnBindFailure is false, a missing property or a mismatched type gives null
            // instead of an exception.
            return Delegate.CreateDelegate( typeof( Action<TValue> ) , obj , @"set_" + propertyName , false , false ) as Action<TValue>;
        }

        public static Func<TValue> CreatePropertyGetDelegate<TValue>( this object obj , string propertyName ) {
            // The getter is bound the same way and returns null under the same conditions.
            return Delegate.CreateDelegate( typeof( Func<TValue> ) , obj , @"get_" + propertyName , false , false ) as Func<TValue>;
        }

        /// <summary>
        /// ループするカウンタの次の値を求める
        /// </summary>
        /// <param name="from">開始値</param>
        /// <param name="until">終了値</param>
        /// <param name="start">現在値</param>
        /// <param name="next">増分</param>
        /// <returns></returns>
        public static int ResolveLoopNext( int from , int until , int start , int next ) {
            if (from > until) throw new ArgumentException( "from <= untilでなければならない" );
            // l is the cycle length. For a negative step the offset is taken from until, so the C#
            // remainder, which keeps the sign of the dividend, still lands inside the range. In
            // 0..9: start 7 with next 5 gives 12 % 10 + 0 = 2, and start 3 with next -4 gives (3 -
            // 4 - 9) % 10 + 9 = 9.
            var l = until - from + 1;
            var f = (next >= 0) ? from : until;
            return ((start + next - f) % l) + f;
        }

        public static int ResolveLoopCount( int from , int until , int start , int next ) {
            if (from > until) throw new ArgumentException( "from <= untilでなければならない" );
            var l = until - from + 1;
            var f = (next >= 0) ? from : until;
            // Counts wraps with the same offset. In 0..9, start 7 with next 5 gives 12 / 10 = 1,
            // and start 3 with next -4 gives -10 / 10 = -1, a backward wrap.
            return (start + next - f) / l;
        }

        public struct master_slave {
            public int master { get; private set; }
            public int slave { get; private set; }
            public master_slave( int master , int slave ) : this() {
                this.master = master;
                this.slave = slave;
            }
        }

        public static master_slave MasterSlaveResolver(
            int master ,
            int master_range_from ,
            int master_range_until ,
            int slave ,
            int slave_range_from ,
            int slave_range_until ,
            int next
        ) {
            // Example with a master range of 0..59 at 50 and a slave range of 0..23 at 23. A next
            // of 15 moves the master to 5 with one wrap, so the slave moves by 1 and wraps to 0.
            var resolvedMaster = ResolveLoopNext( master_range_from , master_range_until , master , next );
            var masterCount = ResolveLoopCount( master_range_from , master_range_until , master , next );
            var resolvedSlave = ResolveLoopNext( slave_range_from , slave_range_until , slave , masterCount );
            return new master_slave( resolvedMaster , resolvedSlave );
        }

        /// <summary>
        /// Each ASCII character that is forbidden in paths maps to a full-width lookalike.
        /// SanitizeForFilename replaces Key with Value, and Desanitize does the reverse.
        /// </summary>
        private readonly static KeyValuePair<char, char>[] SanitizePairs = {
            new KeyValuePair<char, char>('/','／'),
            new KeyValuePair<char, char>('\\','＼'),
            new KeyValuePair<char, char>('?','？'),
            new KeyValuePair<char, char>(':','：'),
            new KeyValuePair<char, char>('*','＊'),
            new KeyValuePair<char, char>('\"','”'),
            new KeyValuePair<char, char>('<','＜'),
            new KeyValuePair<char, char>('>','＞'),
            new KeyValuePair<char, char>('|','｜'),
        };

        public static string SanitizeForFilename( string str ) {
            var sb = new StringBuilder( str );
            foreach (var kvp in SanitizePairs) {
                sb.Replace( kvp.Key , kvp.Value );
            }
            return sb.ToString();
        }

        public static string Desanitize( string str ) {
            var sb = new StringBuilder( str );
            foreach (var kvp in SanitizePairs) {
                // Text that already held these full-width characters comes back with their ASCII
                // counterparts. The two methods are exact inverses only for text without them.
                sb.Replace( kvp.Value , kvp.Key );
            }
            return sb.ToString();
        }

        /// <summary>
        /// プロセスを非同期に起動する
        /// </summary>
        /// <param name="exePath"></param>
        /// <param name="args"></param>
        /// <param name="outputReport">標準出力接続用（最初の一度だけ実行できる）</param>
        /// <param name="errorReport">標準エラー接続用（最初の一度だけ実行できる）</param>
        /// <returns></returns>
        [Obsolete]
        public static Task<int> InvokeProcessAsync( string exePath , string args , IProgress<LogReport> outputReport , IProgress<LogReport> errorReport , StandardInputWriter t ) {
            // Forwards with CancellationToken.None, so the process cannot be cancelled through
            // this overload.
            return InvokeProcessAsync( exePath , args , outputReport , errorReport , t , CancellationToken.None );
        }

        /// <summary>
        /// プロセスを非同期に起動する
        /// </summary>
        /// <param name="exePath"></param>
        /// <param name="args"></param>
        /// <param name="outputReport">標準出力接続用（最初の一度だけ実行できる）</param>
        /// <param name="errorReport">標準エラー接続用（最初の一度だけ実行できる）</param>
        /// <returns></returns>
        public static Task<int> InvokeProcessAsync( string exePath , string args , IProgress<LogReport> outputReport , IProgress<LogReport> errorReport , StandardInputWriter t , CancellationToken ct ) {
            var p = new Process();
            StringEventHander writeLine = ( sender , e ) => {
                // Each SetStr call becomes one line on the child's standard input, until it exits.
                p.StandardInput.WriteLine( e.Str );
            };

            //起動するファイルのパスを指定する
            p.StartInfo.FileName = exePath;
            //起動時のパラメータを指定する
            p.StartInfo.Arguments = args;
            
            // The task is completed only by Exited or the catch block, never by the reader tasks,
            // so it can finish before all redirected output has been reported.
            var tcs = new TaskCompletionSource<int>();
            var started = false;
            try {
                //これがないとコンソールウィンドウが開きます
                p.StartInfo.CreateNoWindow = true;
                //これはUSEShellExcuteがfalseの場合のみ指定可能で、trueの場合は発生するイベントを拾えません
                p.StartInfo.UseShellExecute = false;

                // A stream is redirected only when a reporter or writer is given, because reading
                // a stream that was not redirected throws.
                if (outputReport != null) {
                    //標準出力をリダイレクトする
                    p.StartInfo.RedirectStandardOutput = true;
                }

                if (errorReport != null) {
                    //標準エラー出力をリダイレクトする
                    p.StartInfo.RedirectStandardError = true;
                }

                if (t != null) {
                    p.StartInfo.RedirectStandardInput = true;
                    // The handler is removed again in Exited or in the catch block, so later
                    // SetStr calls no longer reach this process.
                    t.StringEvent += writeLine;
                }
                
                p.Exited += (sender, e) => {
                    if (t != null) t.StringEvent -= writeLine;
                    //終了したら終了コードを返す
                    tcs.TrySetResult(p.ExitCode);
                };
                
                // Without this the Exited event is never raised, and the task would not complete.
                p.EnableRaisingEvents = true;

                //起動
                started = p.Start();
                // Cancelling kills the process, even when the token was cancelled before the start.
                // Exited then completes the task with the exit code, and that ends the registration.
                var registration = ct.Register( () => {
                    try { p.Kill(); } catch (InvalidOperationException) { } // already exited
                } );
                // Disposes the cancellation registration once the task ends, whatever its final
                // state.
                tcs.Task.ContinueWith( _ => registration.Dispose() );

                // 標準出力の読み取り
                if (outputReport != null) {
                    // Each report holds whatever Read returned, up to 256 characters, so a line
                    // can be split across reports. EndOfStream is checked after the read, so at
                    // least one report is always made, possibly an empty one.
                    Task.Run(() => {
                        StreamReader srOutput = p.StandardOutput;
                        char[] buffer = new char[256];
                        do {
                            var count = srOutput.Read(buffer, 0, buffer.Length);
                            var readed = new string(buffer, 0, count);
                            outputReport.Report(new LogReport { Log = readed });
                        } while (!srOutput.EndOfStream);
                    });
                }
                

                // 標準エラー出力の読み取り
                if (errorReport != null) {
                    Task.Run(() => {
                        StreamReader srErrOutput = p.StandardError;
                        do {
                            char[] buffer = new char[256];
                            var count = srErrOutput.Read(buffer, 0, buffer.Length);
                            var readed = new string(buffer, 0, count);
                            errorReport.Report(new LogReport { Log = readed });
                        } while (!srErrOutput.EndOfStream);
                    } );
                }
            }
            catch (Exception ex) {
                // A failure while setting up or starting kills a process that has started, unhooks
                // the input writer and faults the returned task rather than throwing to the
                // caller.
                if (p != null && started && !p.HasExited) p.Kill();
                if (t != null) t.StringEvent -= writeLine;
                tcs.SetException( ex );
            }

            return tcs.Task;
        }

        #region "LogReport"
        public class LogReport {
            public string Log;
        }
        #endregion

        #region "StandardInputWriter"

        public class StandardInputWriter {
            public event StringEventHander StringEvent;

            /// <summary>
            /// With no subscriber the string is dropped silently.
            /// </summary>
            public void SetStr(string str) {
                if (StringEvent != null) {
                    var e = new StringEventArgs();
                    e.Str = str;
                    StringEvent(this, e);
                }
            }
        }

        public class StringEventArgs : EventArgs {
            public string Str;
        }
        public delegate void StringEventHander(object sender, StringEventArgs e);

        #endregion
    }
}

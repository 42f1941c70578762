/*
 * Event delegates and argument types for string notifications, plus a buffer that cuts streamed
 * text at separator strings. SplitBuffer appends under a lock. Once any separator is present, it
 * raises AddedEvent with each complete piece and keeps only the unfinished tail for later Add
 * calls.
 */
namespace pelreria.MyCommon {
    using System;

    public delegate void AddedEventHandler( object sender , AddedEventArgs e );
    public delegate void ChangeEventHandler( object sender , ChangedEventArgs e );
    public delegate void StringListEventHander( object sender , StringListEventArgs e );

    public class AddedEventArgs : EventArgs {
        public static readonly AddedEventArgs Empty;
        public string AddedString { get; set; }
    }

    public class ChangedEventArgs : EventArgs {
    }

    public class StringListEventArgs : EventArgs {
        public static readonly AddedEventArgs Empty;
        public System.Collections.Generic.List<string> AddedStringList { get; set; }
    }

    public class SplitBuffer {
        private readonly System.Text.StringBuilder sb;
        private readonly object sender;
        public string[] SplitString { get; set; }
        
        private object lockObj = new object();

        public event StringListEventHander AddedEvent;

        public SplitBuffer( object sender, string splitString ) {
            this.sender = sender;
            this.SplitString = new string[] { splitString };
            this.sb = new System.Text.StringBuilder();
        }

        public SplitBuffer( object sender, string[] splitString ) {
            this.sender = sender;
            this.SplitString = splitString;
            this.sb = new System.Text.StringBuilder();
        }

        /// <summary>
        /// Example with separator "\n": buffer "ab" plus "c\nde\nf" splits into "abc", "de" and
        /// "f". The event gets "abc" and "de", and "f" stays buffered. Text that ends in a
        /// separator leaves an empty tail, so the buffer empties.
        /// </summary>
        public void Add( string addData ) {
            lock (lockObj) {
                this.sb.Append( addData );
                // The whole buffer is split again on every call, so a separator cut across two Add
                // calls is still found. Empty pieces between adjacent separators are kept.
                var buff = sb.ToString().Split( SplitString ,System.StringSplitOptions.None);
                // 最後の要素は部分文字列なので用なし
                if (buff.Length > 1) {
                    if (this.AddedEvent != null) {
                        var e = new StringListEventArgs();
                        var addList = new System.Collections.Generic.List<string>(buff);
                        if (addList.Count > 0)  addList.RemoveAt( addList.Count - 1 );
                        e.AddedStringList = addList;
                        // Raised while the lock is held, with the sender given to the constructor
                        // rather than the buffer itself.
                        this.AddedEvent( this.sender, e );
                    }
                    // Runs even with no subscriber, so the complete pieces are then dropped.
                    this.sb.Clear();
                    this.sb.Append( buff[buff.Length - 1] );
                }
            }
        }

        public void Clear() {
            this.sb.Clear();
        }
    }


    public enum LogLevel {
        error,
        notice,
        debug,
    }
}

/*
 * Unit tests for the Tool helpers: HTML attribute extraction, member names from lambdas, colour
 * and RGB-string conversion, reflected property delegates, wrapping loop counters, filename
 * sanitizing, design-mode detection, and running a child process with its output and error streams
 * reported and its input written. The process tests start /bin/sh, /bin/sleep and /bin/true, so
 * they need a Unix-like system.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using pelreria.MyCommon;
using Xunit;

namespace pelreria.Tests {
    public class ToolTests {
        [Fact]
        public void ExtractAttributesReadsDoubleQuotedValues() {
            // A value containing a space, "big red", must stay whole as one attribute.
            var attributes = Tool.ExtractAttributes( "<a href=\"x.html\" class=\"big red\">" );

            Assert.Equal( new Dictionary<string, string> { { "href" , "x.html" } , { "class" , "big red" } } , attributes );
        }

        [Fact]
        public void GetNameGivesTheMemberName() {
            var point = new Point();

            // The lambda is not called for its value; GetName returns the name of the member it
            // accesses.
            Assert.Equal( "X" , Tool.GetName( () => point.X ) );
        }

        [Fact]
        public void ColorConvertsToRgbStringsAndBack() {
            string r, g, b;
            Color color;
            Tool.Color2RGB( Color.FromArgb( 1 , 128 , 255 ) , out r , out g , out b );

            Assert.Equal( new[] { "1" , "128" , "255" } , new[] { r , g , b } );
            Assert.True( Tool.RGB2Color( r , g , b , out color ) );
            Assert.Equal( Color.FromArgb( 1 , 128 , 255 ) , color );
            // An unparsable component makes RGB2Color return false and set the output colour to
            // Color.White.
            Assert.False( Tool.RGB2Color( "x" , g , b , out color ) );
            Assert.Equal( Color.White , color );
        }

        [Fact]
        public void PropertyDelegatesWriteAndReadThatObject() {
            var text = new StringBuilder( "abc" );

            // The delegate is bound to this StringBuilder, so setting Length to 1 cuts "abc" to
            // "a".
            text.CreatePropertySetDelegate<int>( "Length" )( 1 );

            Assert.Equal( "a" , text.ToString() );
            Assert.Equal( 1 , text.CreatePropertyGetDelegate<int>( "Length" )() );
            // Both factories return null instead of throwing, whether the property is missing or
            // the requested type (string here, where Length is int) doesn't match.
            Assert.Null( text.CreatePropertySetDelegate<int>( "NoSuchProperty" ) );
            Assert.Null( text.CreatePropertyGetDelegate<string>( "Length" ) );
        }

        [Fact]
        public void LoopCountersWrapAndCarry() {
            // The numbers fit an inclusive range 1..5 of five values: 4 + 3 = 7 wraps to 2 with
            // one carry, and 2 − 3 = −1 wraps to 4 with a carry of −1.
            Assert.Equal( 2 , Tool.ResolveLoopNext( 1 , 5 , 4 , 3 ) );
            Assert.Equal( 1 , Tool.ResolveLoopCount( 1 , 5 , 4 , 3 ) );
            Assert.Equal( 4 , Tool.ResolveLoopNext( 1 , 5 , 2 , -3 ) );
            Assert.Equal( -1 , Tool.ResolveLoopCount( 1 , 5 , 2 , -3 ) );

            // The result fits a master at 4 in 1..5 stepped by 3, which wraps to 2 and carries 1
            // into a slave at 10 in 0..10; 10 + 1 wraps to 0.
            var resolved = Tool.MasterSlaveResolver( 4 , 1 , 5 , 10 , 0 , 10 , 3 );
            Assert.Equal( new[] { 2 , 0 } , new[] { resolved.master , resolved.slave } );

            // Bounds given in descending order are rejected by both methods.
            Assert.Throws<ArgumentException>( () => Tool.ResolveLoopNext( 5 , 1 , 3 , 1 ) );
            Assert.Throws<ArgumentException>( () => Tool.ResolveLoopCount( 5 , 1 , 3 , 1 ) );
        }

        [Fact]
        public void SanitizeMakesReservedCharactersFullWidthAndBack() {
            var sanitized = Tool.SanitizeForFilename( "a/\\?:*\"<>|b" );

            // Each character reserved in filenames becomes its full-width form, and the letters
            // around them are left as they are.
            Assert.Equal( "a／＼？：＊”＜＞｜b" , sanitized );
            Assert.Equal( "a/\\?:*\"<>|b" , Tool.Desanitize( sanitized ) );
        }

        [Fact]
        public void IsDesignModeIsFalseAtRunTime() {
            using (var control = new Control()) {
                Assert.False( control.IsDesignMode() );
            }
        }

        [Fact( Timeout = 10000 )]
        public async Task InvokeProcessAsyncConnectsTheChildsStreams() {
            var output = new TextReport();
            var error = new TextReport();
            var input = new Tool.StandardInputWriter();

            // The shell reads one line from standard input, echoes it to stdout, writes to stderr
            // and exits with 3; SetStr supplies that line after the start.
            var exit = Tool.InvokeProcessAsync( "/bin/sh" , "-c \"read line; echo out $line; echo err >&2; exit 3\"" , output , error , input , CancellationToken.None );
            input.SetStr( "hello" );

            Assert.Equal( 3 , await exit );
            // The reported text is polled for up to five seconds, so the check doesn't depend on
            // the last reports having arrived when the exit task completes.
            Assert.True( SpinWait.SpinUntil( () => output.ToString() == "out hello\n" && error.ToString() == "err\n" , 5000 ) );
        }

        [Fact( Timeout = 10000 )]
        public async Task InvokeProcessAsyncKillsOnCancelAndFaultsWhenMissing() {
            var cancel = new CancellationTokenSource();
            var sleeping = Tool.InvokeProcessAsync( "/bin/sleep" , "30" , null , null , null , cancel.Token );

            cancel.Cancel();

            // Cancelling must end the task well before the 30-second sleep would; WhenAny returns
            // whichever task finishes first.
            Assert.Same( sleeping , await Task.WhenAny( sleeping , Task.Delay( 5000 ) ) );

            // A token cancelled before the start kills the process; one cancelled after the exit is harmless.
            var cancelledFirst = Tool.InvokeProcessAsync( "/bin/sleep" , "30" , null , null , null , new CancellationToken( true ) );
            Assert.Same( cancelledFirst , await Task.WhenAny( cancelledFirst , Task.Delay( 5000 ) ) );
            var cancelLater = new CancellationTokenSource();
            Assert.Equal( 0 , await Tool.InvokeProcessAsync( "/bin/true" , "" , null , null , null , cancelLater.Token ) );
            cancelLater.Cancel();
            // Starting a program that doesn't exist faults the task with Win32Exception.
            await Assert.ThrowsAsync<Win32Exception>( () => Tool.InvokeProcessAsync( "/no/such/program" , "" , null , null , null , CancellationToken.None ) );
        }

        /// <summary>
        /// Collects reported text on the reporting thread; Progress&lt;T&gt; would post to a
        /// SynchronizationContext that nothing pumps here.
        /// </summary>
        class TextReport : IProgress<Tool.LogReport> {
            /// <summary>
            /// Reports can come from threads other than the test's, so every access to the text
            /// takes a lock on it.
            /// </summary>
            readonly StringBuilder text = new StringBuilder();

            public void Report( Tool.LogReport value ) {
                lock (text) text.Append( value.Log );
            }

            public override string ToString() {
                lock (text) return text.ToString();
            }
        }
    }
}

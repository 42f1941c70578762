/*
 * Integration tests that run a SocketStreamAsync client against a TcpListener on loopback. Each
 * test records the client's events as strings, in the order they are raised, and then compares the
 * whole sequence. The tests cover sending and receiving lines, disconnecting, a send after the
 * peer has reset the connection, and connecting where nothing listens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using pelreria.Net;
using Xunit;

namespace pelreria.Tests {
    public class SocketStreamAsyncTests : IDisposable {
        /// <summary>
        /// Port 0 lets the operating system pick a free port; Port reads back the port it chose.
        /// </summary>
        readonly TcpListener listener = new TcpListener( IPAddress.Loopback , 0 );
        readonly SocketStreamAsync client = new SocketStreamAsync( "\n" , Encoding.UTF8 , 4 );
        readonly List<string> events = new List<string>();

        int Port {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh listener, client
        /// and event list.
        /// </summary>
        public SocketStreamAsyncTests() {
            client.ConnectSuccess += ( sender , e ) => events.Add( "connected" );
            client.ConnectionFailed += ( sender , e ) => events.Add( "failed" );
            client.Sent += ( sender , e ) => events.Add( "sent " + e.Message );
            client.Received += ( sender , e ) => events.Add( "received " + string.Join( "," , e.AddedStringList ) );
            client.ReceiveEnd += ( sender , e ) => events.Add( "end" );
            client.Disconnected += ( sender , e ) => events.Add( "disconnected" );
            listener.Start();
        }

        public void Dispose() {
            listener.Stop();
        }

        [Fact( Timeout = 10000 )]
        public async Task SendsAndReceivesLinesUntilTheServerCloses() {
            await client.ConnectAsync( "127.0.0.1" , Port );
            using (var server = await listener.AcceptTcpClientAsync()) {
                var stream = server.GetStream();
                await client.SendAsync( "hello\n" );
                // Reading one line on the server side confirms that the sent text arrived,
                // terminator included.
                Assert.Equal( "hello" , await new StreamReader( stream ).ReadLineAsync() );

                var receiving = client.ReceiveAsync();
                var lines = Encoding.UTF8.GetBytes( "one\ntwo\n" );
                // The first write is "one\ntw" and the second is "o\n", so the second line arrives
                // split across two writes, yet each line must still come back as its own Received
                // event.
                await stream.WriteAsync( lines , 0 , 6 );
                await Task.Delay( 100 );
                await stream.WriteAsync( lines , 6 , 2 );
                await Task.Delay( 100 );
                // Closing from the server side ends the receive loop; the expected events show
                // "end" and no "disconnected".
                server.Close();
                await receiving;
            }

            Assert.Equal( new[] { "connected" , "sent hello\n" , "received one" , "received two" , "end" } , events );
        }

        [Fact( Timeout = 10000 )]
        public async Task DisconnectReleasesTheSocket() {
            await client.ConnectAsync( "127.0.0.1" , Port );
            using (await listener.AcceptTcpClientAsync()) {
                await client.DisconnectAsync();
            }

            Assert.Equal( new[] { "connected" , "disconnected" } , events );
            Assert.True( client.IsDisposed );
        }

        [Fact( Timeout = 10000 )]
        public async Task SendingOnAResetConnectionFails() {
            await client.ConnectAsync( "127.0.0.1" , Port );
            using (var server = await listener.AcceptSocketAsync()) {
                // A zero linger timeout makes the close reset the connection instead of closing it
                // gracefully.
                server.LingerState = new LingerOption( true , 0 );
            }
            // The delay gives the reset time to reach the client before it sends.
            await Task.Delay( 200 );

            await Assert.ThrowsAsync<SocketException>( () => client.SendAsync( "lost\n" ) );
            Assert.Equal( new[] { "connected" , "disconnected" } , events );
        }

        [Fact( Timeout = 10000 )]
        public async Task ConnectingWhereNothingListensFails() {
            var port = Port;
            // Stopping the listener leaves nothing on the port, so the connect is refused; the
            // only event expected is "failed".
            listener.Stop();

            await Assert.ThrowsAsync<SocketException>( () => client.ConnectAsync( "127.0.0.1" , port ) );
            Assert.Equal( new[] { "failed" } , events );
        }
    }
}

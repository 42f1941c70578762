/*
 * Turns the Begin/End calls that Socket uses for connecting, receiving, sending and disconnecting
 * into Tasks, so callers can await them.
 */
using System.Net.Sockets;
using System.Threading.Tasks;

namespace pelreria.Net {
    /// <summary>
    /// Wraps the Socket's Begin/End pairs in Tasks. A failure faults the task with the
    /// socket's own SocketException.
    /// </summary>
    public static class SocketExtensions {
        public static Task ConnectTaskAsync( this Socket socket , string host , int port ) {
            // The host and port go to BeginConnect through FromAsync's two typed arguments, and
            // the state object is null.
            return Task.Factory.FromAsync<string, int>( socket.BeginConnect , socket.EndConnect , host , port , null );
        }

        /// <summary>
        /// 受信したバイト数を返す。相手が切断した場合は0
        /// </summary>
        public static Task<int> ReceiveTaskAsync( this Socket socket , byte[] buffer , int offset , int size ) {
            // FromAsync accepts at most three typed arguments, but BeginReceive needs five before
            // the callback, so a lambda captures the buffer, offset and size instead.
            return Task<int>.Factory.FromAsync(
                ( callback , state ) => socket.BeginReceive( buffer , offset , size , SocketFlags.None , callback , state ) ,
                socket.EndReceive , null );
        }

        /// <summary>
        /// Always sends the whole array from offset zero; the task's value is the count that
        /// EndSend returns.
        /// </summary>
        public static Task<int> SendTaskAsync( this Socket socket , byte[] buffer ) {
            return Task<int>.Factory.FromAsync(
                ( callback , state ) => socket.BeginSend( buffer , 0 , buffer.Length , SocketFlags.None , callback , state ) ,
                socket.EndSend , null );
        }

        public static Task DisconnectTaskAsync( this Socket socket , bool reuseSocket ) {
            return Task.Factory.FromAsync( socket.BeginDisconnect , socket.EndDisconnect , reuseSocket , null );
        }
    }
}

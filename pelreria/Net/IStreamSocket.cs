/*
 * Contract for a text stream connection: connect to a host and port, send and receive with a
 * timeout, and get incoming data as string lists through the Received event.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using pelreria.MyCommon;

namespace pelreria.Net {
    public interface IStreamSocket {
        bool IsConnected { get; }
        string Host { get; }
        int Port { get; }
        Encoding Encoding { get; set; }

        event EventHandler<StringListEventArgs> Received;
        Task ConnectAsync( string host , int port );
        Task ReceiveAsync( int timeout );
        Task SendAsync( string str , int timeout );
        void Disconnect();
    }
}

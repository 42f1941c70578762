using System;
using System.Text;
using System.Threading.Tasks;
using pelreria.Net;

namespace LineClient {
    /// <summary>
    /// LineClient HOST PORT: prints each line the server sends and sends each line typed on
    /// standard input, until the server closes.
    /// </summary>
    class Program {
        static async Task<int> Main( string[] args ) {
            if (args.Length != 2) {
                Console.Error.WriteLine( "usage: LineClient HOST PORT" );
                return 2;
            }
            var client = new SocketStreamAsync( "\n" , Encoding.UTF8 , 4096 );
            client.Received += ( sender , e ) => e.AddedStringList.ForEach( Console.WriteLine );
            await client.ConnectAsync( args[0] , int.Parse( args[1] ) );
            var receiving = client.ReceiveAsync();
            _ = Task.Run( async () => {
                string line;
                while ((line = Console.ReadLine()) != null) {
                    await client.SendAsync( line + "\n" );
                }
            } );
            await receiving;
            return 0;
        }
    }
}

/*
 * Wraps a TCP socket to connect, send text and receive text, decoding incoming bytes with the
 * chosen encoding and handing them to a SplitBuffer, whose AddedEvent is re-raised as Received.
 * ConnectAsync must run first: the socket field is null until then, and receive, send and
 * disconnect throw ObjectDisposedException while it is null. Socket errors that mean the link
 * dropped, and DisconnectAsync, go through OnDisconnected. OnDisconnected disposes and clears the
 * socket and raises Disconnected at most once between successful connects. Connection success and
 * failure, completed sends and the end of receiving are also reported through events.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using pelreria.MyCommon;

namespace pelreria.Net
{
    [Obsolete]
    public class SocketStreamAsync
    {
        /// <summary>
        /// 送受信に使うSocket
        /// </summary>
        Socket socket;
        /// <summary>
        /// 受け取ったデータを分割するクラス
        /// </summary>
        SplitBuffer splitBuffer;
        /// <summary>
        /// 受信バッファサイズ
        /// </summary>
        readonly int receiveBufferSize;
        /// <summary>
        /// 文字コード
        /// </summary>
        public Encoding Encoding { get; set; }
        /// <summary>
        /// 接続成功時に発生するイベント
        /// </summary>
        public event EventHandler ConnectSuccess;
        /// <summary>
        /// 接続試行が失敗した時に発生するイベント
        /// </summary>
        public event EventHandler ConnectionFailed;
        /// <summary>
        /// 接続が閉じられたときに発生するイベント
        /// </summary>
        public event EventHandler Disconnected;
        /// <summary>
        /// データ受信完了時に発生するイベント
        /// </summary>
        public event StringListEventHander Received;
        /// <summary>
        /// Receive処理が最後まで実行された時に発生するイベント
        /// </summary>
        public event EventHandler ReceiveEnd;
        /// <summary>
        /// データ送信完了時に発生するイベント
        /// </summary>
        public event StringEventHandler Sent;
        /// <summary>
        /// 使用しているスペルエータ
        /// </summary>
        public string[] SpliterString
        {
            get
            {
                return splitBuffer.SplitString;
            }
            set
            {
                splitBuffer.SplitString = value;
            }
        }
        /// <summary>
        /// 接続が確立されているかどうか
        /// </summary>
        public bool IsConnected
        {
            // False before the first ConnectAsync as well, since socket starts out null.
            get { return socket != null && socket.Connected; }
        }
        /// <summary>
        /// 解放されているかどうか
        /// </summary>
        public bool IsDisposed
        {
            // True both before the first ConnectAsync and after OnDisconnected, because both leave
            // socket null.
            get { return socket == null; }
        }

        public SocketStreamAsync(string Splitter, Encoding Encoding, int receiveBufferSize)
        {
            splitBuffer = new SplitBuffer(this, Splitter);
            this.splitBuffer.AddedEvent += splitBuffer_AddedEvent;
            this.Encoding = Encoding;
            this.receiveBufferSize = receiveBufferSize;
        }

        /// <summary>
        /// Copies the split pieces into new args, so subscribers get this object as sender.
        /// </summary>
        void splitBuffer_AddedEvent(object sender, StringListEventArgs e)
        {
            if (this.Received != null)
            {
                StringListEventArgs args = new StringListEventArgs();
                args.AddedStringList = e.AddedStringList;
                this.Received(this, args);
            }
        }

        /// <summary>
        /// 接続先のポート番号と接続先のIPアドレスを指定して接続を行います。
        /// </summary>
        /// <param name="host">接続先のIPアドレスを表す文字列</param>
        /// <param name="port">接続先のポート番号</param>
        public async Task ConnectAsync(string host, int port)
        {
            #region 接続処理
            try
            {
                // A new IPv4 socket is made on every call, so the previous one is closed and replaced.
                if (socket != null) socket.Dispose();
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Resets the split buffer for the new connection before any data can arrive.
                splitBuffer.Clear();
                await socket.ConnectTaskAsync(host, port);
                // Re-arms Disconnected so that the next drop of this connection is reported.
                disconnectedOccurred = false;
            }
            catch (SocketException e)
            {
                // An IsConnected error code is not treated as a failed attempt, so
                // ConnectionFailed is skipped, but the exception still reaches the caller.
                if (e.SocketErrorCode != SocketError.IsConnected && ConnectionFailed != null) ConnectionFailed(this, EventArgs.Empty);
                throw e;
            }
            catch (Exception e)
            {
                if (ConnectionFailed != null) ConnectionFailed(this, EventArgs.Empty);
                throw e;
            }
            #endregion

            if (ConnectSuccess != null) ConnectSuccess(this, EventArgs.Empty);
        }

        /// <summary>
        /// データの受信を非同期に開始します。
        /// </summary>
        public async Task ReceiveAsync()
        {
            this.CheckIsDisposed();

            // One buffer is reused for every read; each pass decodes only the first receivedBytes
            // bytes, for example 10 of 1024.
            byte[] buffer = new byte[receiveBufferSize];

            int receivedBytes = 0;
            do
            {
                try
                {
                    receivedBytes = await socket.ReceiveTaskAsync(buffer, 0, buffer.Length);
                }
                catch (Exception e)
                {//受信エラー
                    // ExceptionHandler always throws, so a receive error leaves the method here
                    // and ReceiveEnd is not raised.
                    this.ExceptionHandler(e);
                }

                // When the peer closes, the read returns 0, an empty string is added, and the loop
                // stops; OnDisconnected is not called on this path.
                string receiveStr = this.Encoding.GetString(buffer, 0, receivedBytes);
                splitBuffer.Add(receiveStr);

            } while (receivedBytes > 0);

            if (this.ReceiveEnd != null) ReceiveEnd(this, EventArgs.Empty);
        }

        /// <summary>
        /// Always rethrows. Reset, aborted and timed-out errors first tear the socket down through
        /// OnDisconnected, after which IsDisposed is true and later calls throw
        /// ObjectDisposedException. Other errors leave the socket in place.
        /// </summary>
        private void ExceptionHandler(Exception ex)
        {
            if (ex is SocketException se)
            {
                bool disconnected = false;

                switch (se.SocketErrorCode)
                {
                    case SocketError.ConnectionReset:
                    case SocketError.ConnectionAborted:
                    case SocketError.TimedOut:
                        disconnected = true;
                        break;
                }

                if (disconnected)
                {
                    this.OnDisconnected();
                }
            }

            throw ex;
        }

        private void CheckIsDisposed()
        {
            if (this.IsDisposed) throw new ObjectDisposedException("socket", "");
        }

        /// <summary>
        /// 通信相手に文字列を送信します。
        /// </summary>
        /// <param name="str">送信する文字列</param>
        public async Task SendAsync(string str)
        {
            this.CheckIsDisposed();

            try
            {
                // The continuation's task is awaited, so an exception rethrown inside it surfaces
                // in the catch below.
                await this.socket.SendTaskAsync(this.Encoding.GetBytes(str))
                .ContinueWith(t =>
                {
                    // A failed send is rethrown here, so Sent is not raised and ExceptionHandler sees it.
                    t.GetAwaiter().GetResult();
                    if (Sent != null)
                    {
                        StringEventArgs e = new StringEventArgs();
                        e.Message = str;
                        Sent(this, e);
                    }
                });
            }
            catch (Exception e)
            {
                this.ExceptionHandler(e);
            }
        }

        /// <summary>
        /// Set once Disconnected has been raised, and cleared by a successful ConnectAsync.
        /// </summary>
        bool disconnectedOccurred;
        private void OnDisconnected()
        {
            // The socket is disposed before the flag check, so it is torn down even when the event
            // is suppressed.
            this.socket.Dispose();
            this.socket = null;

            //接続処理が繰り返し呼ばれた時に毎回このイベントを発生させないために使用する
            if (disconnectedOccurred) return;

            // The flag is set only when a handler is attached, so with no subscriber a later drop
            // can still raise the event.
            if (Disconnected != null)
            {
                Disconnected(this, EventArgs.Empty);
                disconnectedOccurred = true;
            }
        }

        /// <summary>
        /// 接続を非同期に切断します。
        /// </summary>
        public async Task DisconnectAsync()
        {
            this.CheckIsDisposed();

            // Passing false does not keep the socket for reuse. The continuation ignores t's
            // outcome, so OnDisconnected runs and the awaited task completes even if the
            // disconnect itself failed.
            await this.socket.DisconnectTaskAsync(false)
            .ContinueWith(t => { OnDisconnected(); });
        }
    }
}

/*
 * TCP client that either dials a host itself or adopts an already connected socket, optionally
 * wraps the stream in TLS, and then runs a continuous asynchronous read loop. The dialing and
 * socket-only paths end in CreateNetworkStreams and StartReceive; each completed read hands its
 * bytes to OnReceive and queues the next read, until end of stream or an error calls Close(true).
 * Close tears down streams and socket under syncLock and then raises OnDisconnected. The read
 * callback, Close and the connect paths share socket, the streams and rs, and a null socket marks
 * the connection as closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Valvaria.Connection
{
    public class TcpClient
    {
        /// <summary>
        /// Milliseconds; also the upper bound applied to any timeout passed to ConnectAsync.
        /// </summary>
        private const int DefaultConnectionTimeout = 21000;
        private const int DefaultBufferSize = 4096;
        /// <summary>
        /// Defaults in milliseconds for the idle time before the first keep-alive probe and the gap
        /// between probes; used only when KeepAliveEnabled is set before connecting.
        /// </summary>
        private const int DefaultKeepAliveTime = 45000;
        private const int DefaultKeepAliveInterval = 45000;

        private Socket socket;
        /// <summary>
        /// Plain stream over the socket, created without socket ownership, so closing it leaves the
        /// socket for Close to shut down.
        /// </summary>
        private NetworkStream ns = null;
        /// <summary>
        /// Non-null only when SSL is used; layered on ns.
        /// </summary>
        private SslStream ss = null;
        /// <summary>
        /// Staging buffer for one read; replaced after every delivered chunk.
        /// </summary>
        private MemoryStream rs = null;
        /// <summary>
        /// Guards socket, the streams and rs between the read callback, Close and the connect
        /// paths.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// Size of the array used for each BeginRead, so one OnReceive call carries at most this
        /// many bytes.
        /// </summary>
        private int bufferSize = 0;

        /// <summary>
        /// コネクション確立時のコールバックを取得または設定します
        /// </summary>
        public Action OnConnected { get; set; }
        /// <summary>
        /// コネクション切断時のコールバックを取得または設定します
        /// </summary>
        public Action<bool> OnDisconnected { get; set; }
        /// <summary>
        /// データ受信時のコールバックを取得または設定します
        /// </summary>
        public Action<byte[]> OnReceive { get; set; }
        /// <summary>
        /// 接続時にSSLを使用するかどうかを取得または設定します
        /// </summary>
        public bool SSLEnabled { get; set; }
        /// <summary>
        /// TCP-Keep-Alive機能を使用するかどうかを取得または設定します
        /// </summary>
        public bool KeepAliveEnabled { get; set; }
        /// <summary>
        /// TCP-Keep-Alive機能を利用するときの死活監視間隔(ミリ秒)を取得または設定します
        /// <para>死活監視中に応答がないと次の死活監視を開始します</para>
        /// <para>KeepAliveEnabled == true限定の設定フィールドです</para>
        /// </summary>
        public int KeepAliveTime { get; set; }
        /// <summary>
        /// TCP-Keep-Alive機能を利用するときの死活監視応答無しタイムアウト時間(ミリ秒)を取得または設定します
        /// <para>応答なしタイムアウトが発生すると死活監視が失敗とみなし、OnDisconnectedイベントが発生します。</para>
        /// <para>KeepAliveEnabled == true限定の設定フィールドです</para>
        /// </summary>
        public int KeepAliveInterval { get; set; }

        /// <summary>
        /// TCP/IP通信を行うクライアントクラスのコンストラクタです
        /// </summary>
        /// <param name="receiveBufferSize">受信バッファサイズ</param>
        public TcpClient(int receiveBufferSize = DefaultBufferSize)
        {
            bufferSize = receiveBufferSize;
            // SSL and keep-alive settings are read only when a connection is made, so they must be
            // set between construction and Connect.
            SSLEnabled = false;
            KeepAliveEnabled = false;
            KeepAliveTime = DefaultKeepAliveTime;
            KeepAliveInterval = DefaultKeepAliveInterval;
        }

        /// <summary>
        /// 指定したソケットを通じて接続を確立し、データの受信を開始します
        /// </summary>
        /// <param name="connectionSocket">通信に使用するSocket</param>
        public void Connect(Socket connectionSocket)
        {
            // The socket must already be connected; with SSLEnabled the TLS handshake runs
            // synchronously here, and OnConnected is not raised on this path.
            socket = connectionSocket;

            CreateNetworkStreams();
            StartReceive();
        }
        /// <summary>
        /// 指定したソケットとストリームを使用して通信を開始します
        /// </summary>
        /// <param name="connectionSocket">通信を行うTCP/IPコネクションに対応するSocketクラスのインスタンス(接続済)</param>
        /// <param name="networkStream">通信に使用するNetworkStreamクラスのインスタンス(SSLは使わない場合はnull)</param>
        /// <param name="sslStream">通信に使用するSslStreamクラスのインスタンス(SSLを使う場合はnull)</param>
        public void Connect(Socket connectionSocket, NetworkStream networkStream, SslStream sslStream)
        {
            socket = connectionSocket;
            // The caller's streams are used as given, with no handshake; SSLEnabled still decides
            // which of the two is read, so it must match the stream that was passed.
            ns = networkStream;
            ss = sslStream;

            rs = new MemoryStream();
            byte[] bytes = new byte[bufferSize];
            GetConnectionStream(SSLEnabled).BeginRead(bytes, 0, bytes.Length, ReceiveDataCallback, bytes);
        }

        /// <summary>
        /// サーバーにＴＣＰ接続要求を行います
        /// </summary>
        /// <param name="host">サーバーのホスト名</param>
        /// <param name="port">サーバーのポート番号</param>
        /// <param name="timeout">接続要求終了までのタイムアウト</param>
        /// <returns>接続に成功した場合はTrue、さもなければFalseを返す</returns>
        public bool Connect(string host, int port, int timeout = DefaultConnectionTimeout)
        {
            // Blocks the caller until the background connect finishes; errors such as a failed DNS
            // lookup surface from Result wrapped in an AggregateException.
            var task = this.ConnectAsync(host, port, timeout);
            return task.Result;
        }
        /// <summary>
        /// 指定したソケット情報を持つホストサーバーにＴＣＰ接続要求を行います
        /// </summary>
        /// <param name="host">サーバーのホスト名</param>
        /// <param name="port">サーバーのポート番号</param>
        /// <param name="localBindingIp">ローカルネットワークのIPアドレス(無しの場合はEmpty)</param>
        /// <param name="localBindingPort">ローカルネットワークのポート番号</param>
        /// <param name="timeout">接続要求終了までのタイムアウト</param>
        /// <returns>接続に成功した場合はtrue、さもなければfalseを返す</returns>
        public bool Connect(string host, int port, string localBindingIp, int localBindingPort, int timeout = DefaultConnectionTimeout)
        {
            var task = this.ConnectAsync(host, port, localBindingIp, localBindingPort, timeout);
            return task.Result;
        }

        /// <summary>
        /// サーバーにＴＣＰ接続要求を行います
        /// </summary>
        /// <param name="host">サーバーのホスト名</param>
        /// <param name="port">サーバーのポート番号</param>
        /// <param name="timeout">接続要求終了までのタイムアウト</param>
        /// <returns>接続に成功した場合はTrue、さもなければFalseを返す</returns>
        public Task<bool> ConnectAsync(string host, int port, int timeout = DefaultConnectionTimeout)
        {
            // An empty local IP skips Bind, so the -1 port is never used.
            return ConnectAsync(host, port, "", -1, timeout);
        }
        /// <summary>
        /// 指定したソケット情報を持つホストサーバーにＴＣＰ接続要求を行います
        /// </summary>
        /// <param name="host">サーバーのホスト名</param>
        /// <param name="port">サーバーのポート番号</param>
        /// <param name="localBindingIp">ローカルネットワークのIPアドレス(無しの場合はEmpty)</param>
        /// <param name="localBindingPort">ローカルネットワークのポート番号</param>
        /// <param name="timeout">接続要求終了までのタイムアウト</param>
        /// <returns>接続に成功した場合はtrue、さもなければfalseを返す</returns>
        public Task<bool> ConnectAsync(string host, int port, string localBindingIp = "", int localBindingPort = -1, int timeout = DefaultConnectionTimeout)
        {
            return Task.Factory.StartNew(() =>
            {
                bool result = true;
                // A new IPv4-only socket is created for every attempt and stored in the shared
                // field.
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (!string.IsNullOrEmpty(localBindingIp))
                {
                    // Binding has to happen before BeginConnect; IPAddress.Parse throws on a
                    // malformed address.
                    socket.Bind(new IPEndPoint(IPAddress.Parse(localBindingIp), localBindingPort));
                }
                if (KeepAliveEnabled)
                {
                    // Set before connecting so the timings are in place from the start of the
                    // connection.
                    SetKeepAliveEnabled(socket, KeepAliveTime, KeepAliveInterval);
                }
                // Only the first resolved IPv4 address is tried.
                var remoteEP = new IPEndPoint(Array.Find(Dns.GetHostAddresses(host), address => address.AddressFamily == AddressFamily.InterNetwork), port);
                var ar = socket.BeginConnect(remoteEP, null, null);

                // Caps the wait: a requested 30000 ms becomes 21000, while 5000 stays 5000.
                if (DefaultConnectionTimeout < timeout) { timeout = DefaultConnectionTimeout; }

                // A timed-out or refused attempt closes the socket and fires no callback, and the
                // method returns false.
                if (!ar.AsyncWaitHandle.WaitOne(timeout) || !socket.Connected)
                {
                    socket.Close();
                    result = false;
                }
                else
                {
                    // TLS authentication uses the host name given by the caller, and a failed
                    // handshake throws out of the task instead of returning false; OnConnected
                    // fires only after streams are ready and before the first read is queued.
                    CreateNetworkStreams(host);

                    OnConnected?.Invoke();
                    StartReceive();
                }
                return result;
            });
        }

        private void SetKeepAliveEnabled(Socket socket, int keepAliveTime, int keepAliveInterval)
        {
            // Plain keep-alive switch; the IOControl below supplies the timings.
            socket.SetSocketOption(
                System.Net.Sockets.SocketOptionLevel.Socket,
                System.Net.Sockets.SocketOptionName.KeepAlive, true);

            // Builds the 12-byte layout of the Windows tcp_keepalive struct: on/off flag 1, idle
            // time, then probe interval, each a 32-bit integer in machine byte order.
            var input = new List<byte>();
            input.AddRange(BitConverter.GetBytes(1));
            input.AddRange(BitConverter.GetBytes(keepAliveTime));
            input.AddRange(BitConverter.GetBytes(keepAliveInterval));
            socket.IOControl(IOControlCode.KeepAliveValues, input.ToArray(), null);
        }

        /// <summary>
        /// 接続しているサーバーとの通信を終了します
        /// </summary>
        public void Close(bool isSystemCall = false)
        {
            // The read callback calls Close(true) while already holding this lock, which works
            // because the lock is reentrant on the same thread.
            lock (syncLock)
            {
                if (ns != null)
                {
                    // ss was created to own ns, so closing ss would also close ns; closing both
                    // explicitly covers the plain and the SSL case alike.
                    ns.Close();
                }
                if (ss != null)
                {
                    ss.Close();
                }
                if (socket != null)
                {
                    // Shutdown throws if the socket was never connected, so it is skipped then.
                    if (socket.Connected) { socket.Shutdown(SocketShutdown.Both); }
                    socket.Close();
                    // A null socket is the closed marker that the read callback checks before
                    // touching any stream.
                    socket = null;
                }
                if (rs != null)
                {
                    rs.Close();
                    rs = null;
                }
            }
            // Raised on every call, even if nothing was open; isSystemCall is true when the read
            // loop ended the connection and false by default for caller-initiated closes.
            OnDisconnected?.Invoke(isSystemCall);
        }

        private void CreateNetworkStreams(string targetHost = null)
        {
            // ownsSocket is false: the socket outlives this stream and is closed separately in
            // Close.
            ns = new NetworkStream(socket, false);
            if (SSLEnabled)
            {
                // SSL認証を有効に
                ss = new SslStream(ns, false, new RemoteCertificateValidationCallback(
                    delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                    {
                        // Accepts the server certificate only when no chain, name or availability
                        // error was reported.
                        return sslPolicyErrors == SslPolicyErrors.None;
                    }));
                // サーバー認証
                // The certificate is checked against the host name that was connected to, or the
                // peer's address when only a socket was given.
                ss.AuthenticateAsClient(targetHost ?? ((IPEndPoint)socket.RemoteEndPoint).Address.ToString());
            }
        }

        private void StartReceive()
        {
            // The same array is reused for every read on this connection and travels as the async
            // state.
            byte[] bytes = new byte[bufferSize];
            rs = new MemoryStream();
            GetConnectionStream(SSLEnabled).BeginRead(bytes, 0, bytes.Length, ReceiveDataCallback, bytes);
        }

        private void ReceiveDataCallback(IAsyncResult ar)
        {
            int length = -1;

            lock (syncLock)
            {
                // Close already ran, so the stream may be disposed and ending the read is skipped.
                if (socket == null)
                {
                    return;
                }

                try
                {
                    // Any failure to finish the read, such as a disposed stream or a TLS error, is
                    // treated as a lost connection.
                    length = GetConnectionStream(SSLEnabled).EndRead(ar);
                }
                catch (Exception)
                {
                    Close(true);
                    return;
                }
            }

            // Zero bytes means the peer closed its side; e.g. a read that returns 0 after a FIN
            // ends the loop with Close(true).
            if (length <= 0)
            {
                Close(true);
                return;
            }

            var bytes = (byte[])ar.AsyncState;
            byte[] buffer;
            // Under the lock, so a Close from another thread cannot drop rs while it is used.
            lock (syncLock)
            {
                if (socket == null)
                {
                    return;
                }
                // With 10 bytes received into a 4096-byte array only those 10 go into rs, so
                // buffer holds exactly 10.
                rs.Write(bytes, 0, length);

                // ToArray copies, so the reused read array can be refilled while the receiver
                // keeps its own bytes.
                buffer = rs.ToArray();
                rs.Close();
                rs = new MemoryStream();
            }

            // Delivered after leaving the lock taken above, so a handler may Send or Close; the
            // next read is queued only after it returns.
            OnReceive?.Invoke(buffer);

            lock (syncLock)
            {
                // Rechecked because the handler or another thread may have closed the connection
                // meanwhile.
                if (socket != null)
                {
                    try
                    {
                        GetConnectionStream(SSLEnabled).BeginRead(bytes, 0, bytes.Length, ReceiveDataCallback, bytes);
                    }
                    catch (System.IO.IOException)
                    {
                        // A read that cannot even start also counts as a lost connection.
                        Close(true);
                        return;
                    }
                }
            }
        }

        private Stream GetConnectionStream(bool sslEnabled)
        {
            // SSLEnabled is read on every call, so it must not change while connected or reads and
            // writes switch to the other, possibly null, stream.
            return sslEnabled ? ss : ns;
        }

        /// <summary>
        /// サーバーに文字列を送信します
        /// </summary>
        /// <param name="data">送信する文字列</param>
        public void Send(string data)
        {
            // UTF-8 without a BOM; e.g. "A" sends 1 byte and "é" sends 2.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(data);

            Send(buffer);
        }
        /// <summary>
        /// サーバーにバイト配列を送信します
        /// </summary>
        /// <param name="data">送信するバイト配列</param>
        public void Send(byte[] data)
        {
            // Synchronous write on the caller's thread, not under syncLock; before any connection
            // the stream field is null, so connecting comes first.
            GetConnectionStream(SSLEnabled).Write(data, 0, data.Length);
        }
    }
}

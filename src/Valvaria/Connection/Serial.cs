/*
 * Wraps one SerialPort with fixed defaults and exposes its line settings, open and close, sending,
 * and a receive callback. The port is created once in the constructor with COM1, 9600 baud, 8 data
 * bits, no parity, one stop bit and no handshake. The settings properties pass straight through to
 * that port, so they are normally set before SerialConnect. Received bytes arrive on the port's
 * event thread and are handed to OnReceive as a new array for each event.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Valvaria.Connection
{
    public class Serial
    {
        /// <summary>
        /// Created once and reused for every open and close cycle; protected so subclasses can
        /// reach the port directly.
        /// </summary>
        protected SerialPort serial;

        /// <summary>
        /// 受信時イベントのコールバックを取得または設定します
        /// </summary>
        public Action<byte[]> OnReceive { get; set; }

        /// <summary>
        /// シリアル通信クラスのコンストラクタです
        /// </summary>
        public Serial()
        {
            InitializeParameter();
        }
        /// <summary>
        /// シリアル通信接続時基本情報の初期値を指定します
        /// </summary>
        private void InitializeParameter()
        {
            serial = new SerialPort();
            serial.PortName = "COM1";
            serial.BaudRate = 9600;
            serial.DataBits = 8;
            serial.Parity = Parity.None;
            serial.StopBits = StopBits.One;
            serial.Handshake = Handshake.None;
            // Subscribed once here, so reopening the port does not add duplicate handlers.
            serial.DataReceived += new SerialDataReceivedEventHandler(DataReceive);
            // Asserts the RTS and DTR lines while the port is open.
            serial.RtsEnable = true;
            serial.DtrEnable = true;
            // Affects only the port's string methods; DataSend and DataReceive move raw bytes and
            // bypass it.
            serial.Encoding = System.Text.Encoding.ASCII;
        }
        // ポート名
        public string PortNameParam
        {
            get { return serial.PortName; }      // 取得処理
            set { serial.PortName = value; }     // 設定処理
        }
        // ボーレイトを指定
        public int BaudRateParam
        {
            get { return serial.BaudRate; }     // 取得処理
            set { serial.BaudRate = value; }    // 設定処理
        }
        // データビット
        public int DataBitsParam
        {
            get { return serial.DataBits; }     // 取得処理
            set { serial.DataBits = value; }    // 設定処理
        }
        // パリティ
        public Parity ParityParam
        {
            get { return serial.Parity; }       // 取得処理
            set { serial.Parity = value; }  // 設定処理

        }
        // ストップビット
        public StopBits StopBitsParam
        {
            get { return serial.StopBits; }     // 取得処理
            set { serial.StopBits = value; }    // 設定処理
        }
        // フローコントロール
        public Handshake HandshakeParam
        {
            get { return serial.Handshake; }    // 取得処理
            set { serial.Handshake = value; }   // 設定処理
        }
        /// <summary>
        /// シリアルポートを開きます
        /// </summary>
        /// <returns>true:操作開始成功, false:操作開始失敗</returns>
        public bool SerialConnect()
        {
            bool result = false;

            // Opening a port that is already open would throw, so false is returned instead; Open
            // itself can still throw, e.g. when the name does not exist or another process holds
            // the port.
            if (!serial.IsOpen)
            {
                serial.Open();      // シリアル通信開始
                result = true;
            }
            return (result);
        }
        /// <summary>
        /// シリアルポートを閉じます
        /// </summary>
        /// <returns>true:操作終了成功, false:操作終了失敗</returns>
        public bool SerialDisconnect()
        {
            bool result = false;

            if (serial.IsOpen)
            {
                serial.Close();     // シリアル通信終了
                result = true;
            }
            return (result);
        }
        // シリアルポートオープンステータス
        public bool SerialIsOpen
        {
            get { return serial.IsOpen; }       // 取得処理
            set { }                             // 設定処理
        }
        /// <summary>
        /// シリアルポートからの受信データを読み取り、受信時コールバックに渡します
        /// </summary>
        private void DataReceive(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads only what is buffered at this moment, so one device message may arrive split
            // across several events and OnReceive consumers must join the pieces.
            byte[] receivedBytes = new byte[serial.BytesToRead];
            serial.Read(receivedBytes, 0, receivedBytes.GetLength(0));
            OnReceive?.Invoke(receivedBytes);
        }

        /// <summary>
        /// シリアルポートへ送信を行います
        /// </summary>
        /// <param name="data">送信データの配列</param>
        /// <returns>true:操作成功, false:操作失敗</returns>
        public bool DataSend(byte[] data)
        {
            bool result = false;

            // Nothing is written and false is returned while the port is closed; data must not be
            // null.
            if (serial.IsOpen)
            {
                serial.Write(data, 0, data.Length);      // ポートへの出力①(byte型)
                result = true;
            }
            return (result);
        }
        /// <summary>
        /// 利用可能なシリアルポートを取得します
        /// </summary>
        /// <returns>使用可能なシリアルポートのリスト情報</returns>
        public List<string> AvailablePorts()
        {
            List<string> list = new List<string>();
            // Port names as reported by the system, copied into a new list in the same order.
            string[] strPortName = SerialPort.GetPortNames();

            for (int i = 0; i < strPortName.Length; i++)
            {
                list.Add(strPortName[i]);
            }

            return (list);
        }

    }
}

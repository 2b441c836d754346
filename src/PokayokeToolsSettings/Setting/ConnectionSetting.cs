/*
 * Describes one serial or Ethernet link: an enabled flag, the connection type, serial port
 * parameters and an IP endpoint, with defaults of COM1 at 57600 baud, 8 data bits, no parity, one
 * stop bit and no handshake. Load reads a UTF-8 file into a string and passes it to LoadFromJson,
 * which fills a temporary instance and copies each property over; Save writes the indented output
 * of ToJson. ToString gives a short label whose form depends on Enabled and ConnectionType.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using Newtonsoft.Json;
using PokayokeToolsSettings.Connection.Enum;

namespace PokayokeToolsSettings.Setting
{
    /// <summary>
    /// 接続設定用のクラス
    /// </summary>
    public class ConnectionSetting
    {
        #region "Properties"

        /// <summary>
        /// 有効化フラグ
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// 接続種別
        /// </summary>
        [JsonProperty("connection_type")]
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// シリアルポート名
        /// </summary>
        [JsonProperty("serial_port_name")]
        public string SerialPortName { get; set; }

        // 以下、SerialPortに設定する内容。詳細は割愛。

        /// <summary>
        /// ボーレート
        /// </summary>
        [JsonProperty("band_rate")]
        public int BaudRate { get; set; }

        /// <summary>
        /// データ長
        /// </summary>
        [JsonProperty("data_bits")]
        public int DataBits { get; set; }

        /// <summary>
        /// パリティ
        /// </summary>
        [JsonProperty("parity")]
        public Parity Parity { get; set; }

        /// <summary>
        /// ストップビット
        /// </summary>
        [JsonProperty("stop_bits")]
        public StopBits StopBits { get; set; }

        /// <summary>
        /// フロー制御
        /// </summary>
        [JsonProperty("handshake")]
        public Handshake Handshake { get; set; }

        /// <summary>
        /// IPアドレス
        /// </summary>
        [JsonProperty("ip_address")]
        public string IPAddress { get; set; }

        /// <summary>
        /// ポート番号
        /// </summary>
        [JsonProperty("port_number")]
        public int PortNumber { get; set; }

        #endregion

        #region "Constructor"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConnectionSetting()
        {
            ConnectionType = ConnectionType.Serial;
            // A new setting starts disabled, so ToString reports it as disabled until Enabled is
            // set or loaded as true.
            Enabled = false;
            SerialPortName = "COM1";
            BaudRate = 57600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            // The Ethernet endpoint starts empty with port 0; ToString reads these two only when
            // ConnectionType is Ethernet.
            IPAddress = string.Empty;
            PortNumber = 0;
        }

        #endregion

        #region "Public method"

        /// <summary>
        /// 設定情報をファイルから読み込む
        /// </summary>
        /// <param name="filePath"></param>
        public void Load(string filePath)
        {
            try
            {
                var enc = new UTF8Encoding(false);
                var jsonString = string.Empty;
                using (StreamReader reader = new StreamReader(filePath, enc))
                {
                    jsonString = reader.ReadToEnd();
                }

                // Exceptions from opening, reading or parsing reach the caller unchanged through
                // the rethrow below.
                LoadFromJson(jsonString);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Json文字列から設定情報を読み込む
        /// </summary>
        /// <param name="jsonString"></param>
        public void LoadFromJson(string jsonString)
        {
            // The temporary instance is built by the parameterless constructor, so any key missing
            // from the JSON keeps its default; for example, a file holding only "enabled": true
            // loads as an enabled serial link on COM1 at 57600.
            var tempsetting = JsonConvert.DeserializeObject<ConnectionSetting>(jsonString);
            // Every property is copied back one by one, so a property added to the class must also
            // be added here, or loading will leave it at its current value.
            this.Enabled = tempsetting.Enabled;
            this.ConnectionType = tempsetting.ConnectionType;
            this.SerialPortName = tempsetting.SerialPortName;
            this.BaudRate = tempsetting.BaudRate;
            this.DataBits = tempsetting.DataBits;
            this.Parity = tempsetting.Parity;
            this.StopBits = tempsetting.StopBits;
            this.Handshake = tempsetting.Handshake;
            this.IPAddress = tempsetting.IPAddress;
            this.PortNumber = tempsetting.PortNumber;
        }

        /// <summary>
        /// 設定情報をファイルに保存する
        /// </summary>
        /// <param name="filePath"></param>
        public void Save(string filePath)
        {
            var enc = new UTF8Encoding(false);
            // Overwrites rather than appends, and writes UTF-8 without a byte-order mark.
            using (StreamWriter writer = new StreamWriter(filePath, false, enc))
            {
                writer.Write(this.ToJson());
            }
        }

        /// <summary>
        /// Jsonに変換
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Keys follow the JsonProperty names, such as band_rate for BaudRate; with no
            // converter given, the enums are written as their numeric values.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// 所持しているパラメータから作成した文字列情報を返す
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (Enabled)
            {
                // Serial shows only the port name, for example COM1. Ethernet joins address and
                // port with a colon, so port 5000 ends the label in ":5000". Any other type prints
                // undefined.
                if (ConnectionType == ConnectionType.Serial)
                {
                    return $"{SerialPortName}";
                }
                else if (ConnectionType == ConnectionType.Ethernet)
                {
                    return $"{IPAddress}:{PortNumber.ToString()}";
                }
                else
                {
                    return $"undefined";
                }

            }
            else
            {
                return $"This conneciton is disabled.";
            }
        }

        #endregion
    }
}

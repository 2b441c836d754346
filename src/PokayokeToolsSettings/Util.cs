/*
 * Static helpers with no instance state. Serial ports are found by querying every Plug and Play
 * entity through WMI, keeping names that end in "(COMn)", and sorting them by port number. A
 * channel number is mapped linearly onto a frequency and checked against fixed 2.4 GHz Wi-Fi
 * channel centres. Raw bytes are turned into text with control characters shown as tags, a polling
 * sleep can end early, and embedded resources are read as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PokayokeToolsSettings
{
    public class Util
    {
        /// <summary>
        /// ToWifiChannels maps channels linearly, frequency = 2403 + (channel - 3), so channel 3
        /// gives 2403 and channel 76 gives 2478.
        /// </summary>
        public static readonly int MinValvariaChannel = 3; // Herutuチャンネル最小値
        public static readonly int MinValvariaChannelFrequency = 2403; // Herutuチャンネル3の周波数
        public static readonly int MaxValvariaChannel = 76; // Herutuチャンネル最大値
        public static readonly int MaxValvariaChannelFrequency = 2478; // Herutuチャンネル76の周波数
        /// <summary>
        /// ToWifiChannels accepts a Wi-Fi channel when the frequency lies within the centre plus or
        /// minus this value, a window 22 wide in total.
        /// </summary>
        public static readonly int WifiFrequencyRange = 11; // 無線の周波数の広がり（±5.5MHz）
        public static readonly int WifiMidFrequency1 = 2412; // 無線チャンネル1の中央の周波数
        public static readonly int WifiMidFrequency2 = 2417; // 無線チャンネル2の中央の周波数
        public static readonly int WifiMidFrequency3 = 2422; // 無線チャンネル3の中央の周波数
        public static readonly int WifiMidFrequency4 = 2427; // 無線チャンネル4の中央の周波数
        public static readonly int WifiMidFrequency5 = 2432; // 無線チャンネル5の中央の周波数
        public static readonly int WifiMidFrequency6 = 2437; // 無線チャンネル6の中央の周波数
        public static readonly int WifiMidFrequency7 = 2442; // 無線チャンネル7の中央の周波数
        public static readonly int WifiMidFrequency8 = 2447; // 無線チャンネル8の中央の周波数
        public static readonly int WifiMidFrequency9 = 2452; // 無線チャンネル9の中央の周波数
        public static readonly int WifiMidFrequency10 = 2457; // 無線チャンネル10の中央の周波数
        public static readonly int WifiMidFrequency11 = 2462; // 無線チャンネル11の中央の周波数
        public static readonly int WifiMidFrequency12 = 2467; // 無線チャンネル12の中央の周波数
        public static readonly int WifiMidFrequency13 = 2472; // 無線チャンネル13の中央の周波数
        public static readonly int WifiMidFrequency14 = 2484; // 無線チャンネル14の中央の周波数
        /// <summary>
        /// Keys are Wi-Fi channels 1 to 14; ToWifiChannels walks this table, so the order of its
        /// result follows the dictionary's enumeration.
        /// </summary>
        private static readonly Dictionary<int, int> WifiMidFrequencies = new Dictionary<int, int>()
        {
            { 1, WifiMidFrequency1 },
            { 2, WifiMidFrequency2 },
            { 3, WifiMidFrequency3 },
            { 4, WifiMidFrequency4 },
            { 5, WifiMidFrequency5 },
            { 6, WifiMidFrequency6 },
            { 7, WifiMidFrequency7 },
            { 8, WifiMidFrequency8 },
            { 9, WifiMidFrequency9 },
            { 10, WifiMidFrequency10 },
            { 11, WifiMidFrequency11 },
            { 12, WifiMidFrequency12 },
            { 13, WifiMidFrequency13 },
            { 14, WifiMidFrequency14 }
        };

        /// <summary>
        /// WindowsシステムからCOMポートのデバイスを取得する
        /// </summary>
        public static List<ComPortDefinition> GetComPortDefinitions()
        {
            // Together with the matching write after sorting, this brackets the WMI query with
            // timestamps on standard output.
            Console.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"));

            var definitions = new List<ComPortDefinition>();
            // ポート情報を取得
            using var portsClass = new ManagementClass("Win32_PnPEntity");
            // The query returns every Plug and Play entity, not only serial ports; the name
            // pattern below does the filtering.
            using var comPorts = portsClass.GetInstances();

            foreach (var port in comPorts)
            {
                var name = port.GetPropertyValue("Name");
                // Entities with no Name are skipped, but they are still disposed at the end of the
                // loop body.
                if (name != null)
                {
                    var deviceName = name.ToString();
                    // The match runs twice, first as a test and then for its groups; for example
                    // "Silicon Labs CP210x USB to UART Bridge (COM3)" yields the label "Silicon
                    // Labs CP210x USB to UART Bridge" and the port "COM3", which has No 3.
                    if (ComPortMatchingPattern.Match(deviceName) != Match.Empty)
                    {
                        var m = ComPortMatchingPattern.Match(deviceName);

                        definitions.Add(new ComPortDefinition(m.Groups[1].Value.Trim(), m.Groups[2].Value.Trim()));
                    }
                }
                // Each WMI object is disposed here, whether or not it produced a definition.
                port.Dispose();
            }

            // COMポート番号の若い順にソートする
            definitions.Sort((a, b) =>
            {
                return (a.No - b.No);
            });

            Console.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"));

            return definitions;
        }

        
        
        /// <summary>
        /// listの各要素をstringに変換してStringBuilderにstring配列(改行区切り)として格納したものを返す
        /// </summary>
        /// <typeparam name="T">変換対象の型</typeparam>
        /// <param name="list">変換対象のリスト</param>
        /// <param name="formatFunction">string変換の標準ではなく、独自の変換方法を使いたい場合は、このメソッドを呼び出す個所における固有の引数変換関数を呼び出す</param>
        public static string ListToString<T>(List<T> list, Func<T, string> formatFunction = null)
        {
            // Without a formatter, each element's ToString is used, so null elements must not be
            // present in that case.
            if(formatFunction == null)
            {
                formatFunction = new Func<T, string>(value => value.ToString());
            }

            var builder = new StringBuilder();
            foreach(var r in list)
            {
                // AppendLine adds a newline after every item, including the last, so the result
                // ends with one; an empty list gives an empty string.
                builder.AppendLine(formatFunction(r));
            }

            return builder.ToString();
        }

        
        /// <summary>
        /// herutuチャンネルから、無線チャンネル番号のリストを取得する
        /// </summary>
        /// <param name="valvariaChannel">valvaria</param>
        public static List<int> ToWifiChannels(int valvariaChannel)
        {
            var ret = new List<int>();
            
            // Channels outside 3 to 76 produce an empty list rather than an exception.
            if (valvariaChannel < MinValvariaChannel || MaxValvariaChannel < valvariaChannel)
            {
                return ret;
            }

            // For example, channel 10 gives diff 7 and frequency 2410, which falls inside channel
            // 1 (2401 to 2423) and channel 2 (2406 to 2428) but not channel 3 (2411 to 2433), so
            // the result is [1, 2].
            var diff = valvariaChannel - MinValvariaChannel;
            var frequency = MinValvariaChannelFrequency + diff;

            foreach (var v in WifiMidFrequencies)
            {
                // Both window bounds are inclusive.
                if (v.Value - WifiFrequencyRange <= frequency && frequency <= v.Value + WifiFrequencyRange)
                {
                    ret.Add(v.Key);
                }
            }

            return ret;
        }


        /// <summary>
        /// Group 1 greedily takes any text before the last "(COMn)", and group 2 takes COM plus one
        /// to three digits with no leading zero, so COM1 to COM999; the pattern is not anchored.
        /// </summary>
        private static Regex ComPortMatchingPattern = new Regex(@"(.*)?\((COM[1-9][0-9]?[0-9]?)\)", RegexOptions.Compiled);


        /// <summary>
        /// Indexed by character code 0x00 to 0x1F, giving the mnemonic printed for each.
        /// </summary>
        private static readonly string[] CtrlString = new string[] {
            /* 0x00～ */ "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS",  "HT", "LF",  "VT",  "NP",  "CR",  "SO",  "SI",
            /* 0x10～ */ "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS",  "GS",  "RS",  "US"
        };

        /// <summary>
        /// \p{Cc} matches C0 controls, DEL and C1 controls; after ASCII decoding, bytes above 0x7F
        /// become '?', so only 0x00 to 0x1F and 0x7F reach the evaluator.
        /// </summary>
        private static Regex ControlWordsReplacePattern = new Regex(@"\p{Cc}", RegexOptions.Compiled);

        /// <summary>
        /// バイト配列を制御文字を可視化した文字列に変換して返します
        /// </summary>
        public static string ByteToString(byte[] bytes)
        {
            return ControlWordsReplacePattern.Replace(Encoding.ASCII.GetString(bytes), (str) =>
            {
                var code = (int)str.Value[0];
                // Codes below 32 use the table, so byte 0x0D becomes "<CR>"; DEL falls through to
                // hex and becomes "<7F>".
                if (CtrlString.Length > code)
                {
                    return $"<{CtrlString[code]}>";
                }
                else
                {
                    return $"<{(byte)str.Value[0]:X2}>";
                }
            });
        }

        /// <summary>
        /// スリープ中に任意のイベント発生でスリープを即時終了する
        /// </summary>
        public static bool SmartSleep(int sleepTime, Func<bool> interruptConditionFunction, int resolution = 10)
        {
            // The condition is checked before the first sleep, so it runs at least once even for a
            // sleepTime of 0, and true is returned as soon as it holds; elapsed time is
            // wall-clock, so the wait can overrun by about one resolution step.
            DateTime startTime = DateTime.Now;

            do
            {
                if(interruptConditionFunction())
                {
                    return true;
                }
                Thread.Sleep(resolution);
            }
            while (sleepTime > (DateTime.Now - startTime).TotalMilliseconds);

            return false;
        }

        /// <summary>
        /// 指定したファイル名の埋め込みリソースの内容を文字列で取得する
        /// 拡張子付きファイル名で指定してください
        /// </summary>
        /// <returns>リソースの中身</returns>
        public static string GetEmbeddedResourceStringByName(string resourceName)
        {
            var assm = Assembly.GetExecutingAssembly();
            var resources = assm.GetManifestResourceNames();
            // The first resource whose manifest name ends with the given name wins; its text is
            // returned trimmed, and string.Empty is returned when none matches.
            foreach (string resource in resources)
            {
                if (resource.EndsWith(resourceName))
                {
                    using (var stream = assm.GetManifestResourceStream(resource))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd().Trim();
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}

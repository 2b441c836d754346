/*
 * Keeps the application's language code, which defaults to en-US, and moves it to and from an
 * indented JSON file under the key "language". Load reads the file and hands the text to
 * LoadFromJson, and Save writes the output of ToJson.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace PokayokeToolsSettings.Setting
{
    /// <summary>
    /// アプリケーション設定情報用のクラス
    /// </summary>
    public class ApplicationSetting
    {
        #region "Properties"

        /// <summary>
        /// 言語コード
        /// </summary>
        [JsonProperty("language")]
        public string LanguageCode { get; set; }
        #endregion

        #region "Constructor"


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ApplicationSetting()
        {
            LanguageCode = "en-US";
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

                // Any read or parse exception is rethrown unchanged by the catch below, so the
                // caller sees the original error and the current language code is left as it was.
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
            // Deserialization runs the parameterless constructor first, so JSON without a
            // "language" key yields en-US; only the code is then copied into this instance.
            var tempsetting = JsonConvert.DeserializeObject<ApplicationSetting>(jsonString);
            LanguageCode = tempsetting.LanguageCode;
        }

        /// <summary>
        /// 設定情報をファイルに保存する
        /// </summary>
        /// <param name="filePath"></param>
        public void Save(string filePath)
        {
            var enc = new UTF8Encoding(false);
            // append is false, so an existing file is overwritten; the encoding writes UTF-8
            // without a byte-order mark.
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
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        #endregion
    }
}

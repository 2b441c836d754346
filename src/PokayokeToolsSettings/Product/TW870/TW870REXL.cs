using System.Collections.Generic;
using Valvaria.Product.Command.TW870R;

namespace PokayokeToolsSettings.Product.TW870
{
    /// <summary>
    /// TW-870R-EXL(受信機)の情報
    /// </summary>
    public class TW870REXL : TW870R
    {
        #region "Constructor"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="productTypeString">製品種類を表す文字列(機種名)</param>
        /// <param name="serialNo">シリアル番号(パイプアドレス)</param>
        /// <param name="version">バージョン</param>
        /// <param name="operationMode">動作モード</param>
        /// <param name="maxTransmissionCount">最大送信回数</param>
        /// <param name="channelTable">チャンネルテーブル</param>
        public TW870REXL(string productTypeString, string serialNo, string version, OperationMode operationMode, MaxTransmissionCount maxTransmissionCount, List<int> channelTable)
            : base(ProductType.TW870REXL, productTypeString, serialNo, version, operationMode, maxTransmissionCount, channelTable)
        {
        }

        #endregion
    }
}

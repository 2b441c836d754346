using System.Collections.Generic;
using Valvaria.Product.Command.TW870R;

namespace PokayokeToolsSettings.Product.TW870
{
    /// <summary>
    /// TW-870R(受信機)の情報
    /// </summary>
    public class TW870R : ProductBase
    {
        #region "Fields"

        /// <summary>
        /// 動作モード
        /// </summary>
        private readonly OperationMode operationMode;

        #endregion

        #region "Properties"

        /// <summary>
        /// 最大送信回数
        /// </summary>
        public MaxTransmissionCount MaxTransmissionCount { get; private set; }

        /// <summary>
        /// チャンネルテーブル
        /// </summary>
        public List<int> ChannelTable { get; private set; }

        #endregion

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
        public TW870R(string productTypeString, string serialNo, string version, OperationMode operationMode, MaxTransmissionCount maxTransmissionCount, List<int> channelTable)
            : this(ProductType.TW870R, productTypeString, serialNo, version, operationMode, maxTransmissionCount, channelTable)
        {
        }

        /// <summary>
        /// コンストラクタ(派生機種用)
        /// </summary>
        /// <param name="productType">製品種類（enum）</param>
        /// <param name="productTypeString">製品種類を表す文字列(機種名)</param>
        /// <param name="serialNo">シリアル番号(パイプアドレス)</param>
        /// <param name="version">バージョン</param>
        /// <param name="operationMode">動作モード</param>
        /// <param name="maxTransmissionCount">最大送信回数</param>
        /// <param name="channelTable">チャンネルテーブル</param>
        protected TW870R(ProductType productType, string productTypeString, string serialNo, string version, OperationMode operationMode, MaxTransmissionCount maxTransmissionCount, List<int> channelTable)
            : base(productType, productTypeString, serialNo, version)
        {
            this.operationMode = operationMode;
            this.MaxTransmissionCount = maxTransmissionCount;
            this.ChannelTable = channelTable;
        }

        #endregion

        #region "Public method"

        /// <summary>
        /// モニターモードかどうかを取得する
        /// </summary>
        /// <returns>true モニターモードの場合</returns>
        public bool IsMonitorMode()
        {
            return this.operationMode == OperationMode.Monitor;
        }

        /// <summary>
        /// ソフトウェア更新モードかどうかを取得する
        /// </summary>
        /// <returns>true ソフトウェア更新モードの場合</returns>
        public bool IsSoftwareUpdateMode()
        {
            return this.operationMode == OperationMode.SoftwareUpdate;
        }

        /// <summary>
        /// 送信機設定モードかどうかを取得する
        /// </summary>
        /// <returns>true 送信機設定モードの場合</returns>
        public bool IsTransmitterSettingMode()
        {
            return this.operationMode == OperationMode.TransmitterSetting;
        }

        /// <summary>
        /// チャンネルテーブルを所持しているかどうかを取得する
        /// </summary>
        /// <returns>true 4チャンネル分の値を所持している場合</returns>
        public bool IsExistsChannelTable()
        {
            // The channel pane reads entries 0 to 3, so only a full table of four counts.
            return this.ChannelTable != null && this.ChannelTable.Count == ChannelTableCommand.ValidChannelTableValueCount;
        }

        /// <summary>
        /// 設定後のチャンネルテーブルを反映する
        /// </summary>
        /// <param name="channelTable">チャンネルテーブル</param>
        public void UpdateChannelTable(List<int> channelTable)
        {
            this.ChannelTable = channelTable;
        }

        /// <summary>
        /// 設定後の最大送信回数を反映する
        /// </summary>
        /// <param name="maxTransmissionCount">最大送信回数</param>
        public void UpdateMaxTransmissionCount(MaxTransmissionCount maxTransmissionCount)
        {
            this.MaxTransmissionCount = maxTransmissionCount;
        }

        /// <summary>
        /// 更新後のバージョンを反映する
        /// </summary>
        /// <param name="version">バージョン</param>
        public void UpdateVersion(string version)
        {
            // IsSame compares the version, so a device that comes back after an update must be
            // compared with its new version.
            this.Version = version;
        }

        #endregion
    }
}

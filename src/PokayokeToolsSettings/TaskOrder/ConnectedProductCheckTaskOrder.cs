using PokayokeToolsSettings.Connection.Interface;

namespace PokayokeToolsSettings.TaskOrder
{
    /// <summary>
    /// 接続デバイスとの接続確認用タスク定義クラス
    /// </summary>
    public class ConnectedProductCheckTaskOrder : TaskOrderBase
    {
        #region "Constructor"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connection">接続</param>
        /// <param name="timeout">タイムアウト[ms]</param>
        /// <param name="sourceEvent">発生元イベント</param>
        public ConnectedProductCheckTaskOrder(IConnection connection, int timeout, ApplicationEvent sourceEvent = null)
            : base(TaskType.CheckConnectedProduct, connection, timeout, sourceEvent)
        {

        }

        #endregion
    }
}

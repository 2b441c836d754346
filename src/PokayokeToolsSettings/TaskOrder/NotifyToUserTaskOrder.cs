namespace PokayokeToolsSettings.TaskOrder
{
    /// <summary>
    /// ユーザー通知用タスク定義クラス
    /// </summary>
    public class NotifyToUserTaskOrder : TaskOrderBase
    {
        #region "Constructor"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="taskType">タスク種別</param>
        /// <param name="message">メッセージ</param>
        /// <param name="timeout">タイムアウト[ms]</param>
        /// <param name="sourceEvent">発生元イベント</param>
        public NotifyToUserTaskOrder(TaskType taskType, string message, int timeout, ApplicationEvent sourceEvent = null)
            : base(taskType, message, timeout, sourceEvent)
        {
        }

        #endregion
    }
}

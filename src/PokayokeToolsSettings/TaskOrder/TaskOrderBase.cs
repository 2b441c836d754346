using System;

namespace PokayokeToolsSettings.TaskOrder
{
    /// <summary>
    /// タスク定義クラス
    /// </summary>
    public class TaskOrderBase : ITaskOrder
    {
        #region "Properties"

        /// <summary>
        /// タスク種別
        /// </summary>
        public TaskType TaskType { get; private set; }

        /// <summary>
        /// タスク状態
        /// </summary>
        public TaskStatus TaskStatus { get; protected set; }

        /// <summary>
        /// 引数
        /// </summary>
        public object ArgumentValue { get; private set; }

        /// <summary>
        /// 戻り値
        /// </summary>
        public object ResultValue { get; private set; }

        /// <summary>
        /// タスク終了フラグ
        /// 1度true状態になったら解除されるまではtrueを維持する
        /// </summary>
        public bool Done { get; protected set; }

        /// <summary>
        /// タイムアウト[ms]
        /// </summary>
        public int Timeout { get; private set; }

        /// <summary>
        /// 発生元イベント
        /// </summary>
        public ApplicationEvent SourceEvent { get; private set; }

        #endregion

        #region "Constructor"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="taskType">タスク種別</param>
        /// <param name="argumentValue">引数</param>
        /// <param name="timeout">タイムアウト[ms]</param>
        /// <param name="sourceEvent">発生元イベント</param>
        public TaskOrderBase(TaskType taskType, object argumentValue, int timeout, ApplicationEvent sourceEvent = null)
        {
            this.TaskStatus = TaskStatus.Ready;
            this.TaskType = taskType;
            this.ArgumentValue = argumentValue;
            this.Timeout = timeout;
            this.SourceEvent = sourceEvent;
        }

        #endregion

        #region "Public method"

        /// <summary>
        /// 開始
        /// </summary>
        /// <param name="execFunc">実際に処理する内容</param>
        public virtual void Run(Func<object, ITaskOrder, bool> execFunc)
        {
            // Only a Ready task runs; Running, finished or cancelled tasks are ignored until Reset
            // puts them back to Ready.
            if (TaskStatus != TaskStatus.Ready)
            {
                return;
            }

            TaskStatus = TaskStatus.Running;
            // The return value of execFunc alone decides Completed or UnknownError; an exception
            // from it passes out and leaves the status at Running.
            bool check = execFunc(this.ArgumentValue, this);
            SetDone(check ? TaskStatus.Completed : TaskStatus.UnknownError);
        }

        /// <summary>
        /// タスクを完了済み状態にする
        /// </summary>
        /// <param name="taskResult">実行結果状態</param>
        public virtual void SetDone(TaskStatus taskResult = TaskStatus.Completed)
        {
            // The first result wins, so a late SetDone after Cancel or a timeout cannot overwrite
            // Aborted, Canceled or Timeout.
            if (Done)
            {
                // 通常ここに到達しないはずだが、完了済みの場合は以降の処理を行わない
                // 何回も呼ばれるとTaskResultが意図しない値になるため
                return;
            }

            Done = true;
            TaskStatus = taskResult;
        }

        /// <summary>
        /// タスクをキャンセルする
        /// </summary>
        public virtual void Cancel()
        {
            // Ready becomes Canceled and Running becomes Aborted; a task that is already finished
            // keeps its status and Done is not touched.
            if (this.TaskStatus == TaskStatus.Ready)
            {
                TaskStatus = TaskStatus.Canceled;
                Done = true;
            }
            else if (TaskStatus == TaskStatus.Running)
            {
                TaskStatus = TaskStatus.Aborted;
                Done = true;
            }
        }

        /// <summary>
        /// 実行可能な状態に戻す
        /// </summary>
        public virtual void Reset()
        {
            // Only a finished task can be reset, so a Running task is never pushed back to Ready
            // from another thread.
            if (!Done)
            {
                // 完了していない場合はリセットしない
                return;
            }

            Done = false;
            TaskStatus = TaskStatus.Ready;
        }

        /// <summary>
        /// 戻り値を格納する
        /// </summary>
        /// <param name="value">戻り値</param>
        public virtual void SetResultValue(object value)
        {
            // The result is kept across Reset, so a rerun task still shows its previous value
            // until it is overwritten.
            this.ResultValue = value;
        }
        #endregion
    }
}

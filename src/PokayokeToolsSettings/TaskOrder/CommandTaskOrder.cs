using System;
using System.Threading;
using System.Threading.Tasks;

namespace PokayokeToolsSettings.TaskOrder
{
    /// <summary>
    /// コマンド送受信用タスク定義クラス
    /// </summary>
    public class CommandTaskOrder : TaskOrderBase
    {
        #region "Properties"

        /// <summary>
        /// コマンド
        /// </summary>
        public byte[] Command { get; }

        /// <summary>
        /// コマンド評価関数取得/設定
        /// コマンド受信時に呼ぶ関数を格納
        /// 引数は受信したデータと当インスタンス
        /// 戻り値は評価内容の結果（true:評価成功 false:評価失敗）
        /// </summary>
        public Func<byte[], CommandTaskOrder, bool> CommandEvaluationFunc { get; set; }

        /// <summary>
        /// タスク状態変更用リセットイベントハンドラ
        /// </summary>
        public ManualResetEventSlim ResetEvent { get; private set; }

        #endregion

        #region "Constructor"

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="command">送信対象コマンド</param>
        /// <param name="timeout">タイムアウト[ms]</param>
        /// <param name="commandEvaluationFunc">受信コマンド評価用メソッド</param>
        /// <param name="sourceEvent">発生元イベント</param>
        public CommandTaskOrder(byte[] command, int timeout, Func<byte[], CommandTaskOrder, bool> commandEvaluationFunc, ApplicationEvent sourceEvent = null)
            : base(TaskType.ExecuteCommand, command, timeout, sourceEvent)
        {
            // The evaluation function is stored for whoever receives the reply; Run never calls
            // it, it only waits for ResetEvent to be set.
            this.CommandEvaluationFunc = commandEvaluationFunc;
            ResetEvent = new ManualResetEventSlim(false);
        }


        #endregion

        #region "Public method"

        /// <summary>
        /// 開始
        /// </summary>
        /// <param name="execFunc">実際に処理する内容</param>
        public override void Run(Func<object, ITaskOrder, bool> execFunc)
        {
            // 実行可能ではない場合は実行しない
            if (TaskStatus != TaskStatus.Ready)
            {
                return;
            }

            // Clearing the signal before sending keeps a Set left over from an earlier run from
            // being taken as this run's reply.
            ResetEvent.Reset();                                         // シグナルを非状態に変更

            TaskStatus = TaskStatus.Running;                            // 状態=実行中
            execFunc.Invoke(ArgumentValue as byte[], this);             // 送信対象コマンドでNotifyFromDriver_ToMainを実行する
            // Blocks the calling thread for up to Timeout ms; if no one sets ResetEvent in time
            // the task ends as Timeout rather than UnknownError.
            SetDone(ResetEvent.Wait(this.Timeout) ? TaskStatus.Completed : TaskStatus.Timeout);
        }

        #endregion
    }
}

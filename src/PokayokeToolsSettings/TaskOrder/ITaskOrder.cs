using System;

namespace PokayokeToolsSettings.TaskOrder
{
    /// <summary>
    /// 
    /// </summary>
    public interface ITaskOrder
    {
        /// <summary>
        /// 
        /// </summary>
        /// <value></value>
        TaskType TaskType { get; }
        /// <summary>
        /// 
        /// </summary>
        TaskStatus TaskStatus { get; }
        /// <summary>
        /// 
        /// </summary>
        object ArgumentValue { get; }
        /// <summary>
        /// 
        /// </summary>
        object ResultValue { get; }
        /// <summary>
        /// 
        /// </summary>
        bool Done { get; }
        /// <summary>
        /// 
        /// </summary>
        int Timeout { get; }
        /// <summary>
        /// 
        /// </summary>
        ApplicationEvent SourceEvent { get; }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="execFunc"></param>
        void Run(Func<object, ITaskOrder, bool> execFunc);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="taskResult"></param>
        void SetDone(TaskStatus taskResult = TaskStatus.Completed);
        /// <summary>
        /// 
        /// </summary>
        /// <param name="resultValue"></param>
        void SetResultValue(object resultValue);
        /// <summary>
        /// 
        /// </summary>
        void Cancel();
        /// <summary>
        /// 
        /// </summary>
        void Reset();
    }
}

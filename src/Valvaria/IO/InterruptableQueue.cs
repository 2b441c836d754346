/*
 * Merges two FIFO queues so that readers take items added with EnqueuePriority before any item
 * added with Enqueue, whatever order they were added in. Readers share one lock, so choosing a
 * queue and taking from it happen together, while writers add straight to the concurrent queues.
 */
using System.Collections.Concurrent;

namespace Valvaria.IO
{
    public class InterruptableQueue<T>
    {
        /// <summary>
        /// Taken by Count, TryDequeue and TryPeek; Enqueue and EnqueuePriority do not take it.
        /// </summary>
        private readonly object fetchLock = new object();
        // 割り込み可能な処理を実行する場合用のキュー
        private ConcurrentQueue<T> priorityQueue;
        private ConcurrentQueue<T> mainQueue;
        public int Count
        {
            get
            {
                lock (fetchLock)
                {
                    return priorityQueue.Count + mainQueue.Count;
                }
            }
        }
        public bool IsEmpty
        {
            get
            {
                return Count == 0;
            }
        }

        public InterruptableQueue()
        {
            this.priorityQueue = new ConcurrentQueue<T>();
            this.mainQueue = new ConcurrentQueue<T>();
        }
        /// <summary>
        /// データを取得する
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool TryDequeue(out T data)
        {
            lock (fetchLock)
            {
                var isSuccess = false;
                // The main queue is read only when the priority queue is empty at this check; with
                // both empty the result is false and data is the type default.
                if (0 < priorityQueue.Count)
                {
                    isSuccess = priorityQueue.TryDequeue(out data);
                }
                else
                {
                    isSuccess = mainQueue.TryDequeue(out data);
                }
                return isSuccess;
            }
        }
        public bool TryPeek(out T data)
        {
            lock (fetchLock)
            {
                var isSuccess = false;
                // Peek follows the same choice, so it shows the item the next TryDequeue would
                // take if nothing changes in between.
                if (0 < priorityQueue.Count)
                {
                    isSuccess = priorityQueue.TryPeek(out data);
                }
                else
                {
                    isSuccess = mainQueue.TryPeek(out data);
                }
                return isSuccess;
            }
        }
        /// <summary>
        /// データを登録する
        /// </summary>
        /// <param name="newData"></param>
        public void Enqueue(T newData)
        {
            // Items within each queue keep first-in, first-out order.
            this.mainQueue.Enqueue(newData);
        }
        /// <summary>
        /// 優先的に処理するデータを登録する
        /// </summary>
        /// <param name="newData"></param>
        public void EnqueuePriority(T newData)
        {
            this.priorityQueue.Enqueue(newData);
        }
    }
}

/*
 * Pins down the task-order rules. A CommandTaskOrder completes when its evaluation sets the reset
 * event from another thread, and times out when no reply comes. A TaskOrderBase runs its function
 * once and keeps its first end status. Cancel yields Canceled, Aborted or leaves Completed
 * depending on when it is called. Reset changes nothing while the task is running.
 */
using System;
using PokayokeToolsSettings.TaskOrder;
using Xunit;
using TaskStatus = PokayokeToolsSettings.TaskOrder.TaskStatus;

namespace PokayokeToolsSettings.Tests
{
    /// <summary>
    /// The send-and-wait every command tab and ProductFactory use, and the task rules beneath it.
    /// </summary>
    public class TaskOrderTests
    {
        [Fact]
        public void CommandTaskCompletesOnReplyAndARerunDoesNotTakeTheOldReply()
        {
            // The evaluation accepts any bytes and sets ResetEvent, which lets the waiting Run end
            // as Completed.
            var task = new CommandTaskOrder(new byte[] { 0x40 }, 1000, (receivedBytes, taskOrder) =>
            {
                taskOrder.ResetEvent.Set();
                return true;
            });

            // The reply comes on another thread, as from the serial receive thread.
            task.Run((command, taskOrder) =>
            {
                new System.Threading.Thread(() => task.CommandEvaluationFunc(new byte[] { 0x41 }, task)).Start();
                return true;
            });
            Assert.Equal(TaskStatus.Completed, task.TaskStatus);

            // After Reset, the second run gets no reply. It must time out instead of seeing the
            // event set by the first reply.
            task.Reset();
            task.Run((command, taskOrder) => true);
            Assert.Equal(TaskStatus.Timeout, task.TaskStatus);
        }

        [Theory]
        [InlineData(true, TaskStatus.Completed)]
        [InlineData(false, TaskStatus.UnknownError)]
        public void RunEndsByResultOnceAndKeepsFirstResult(bool result, TaskStatus expected)
        {
            var order = new TaskOrderBase(TaskType.ExecuteCommand, null, 0);
            var calls = 0;
            Func<object, ITaskOrder, bool> exec = (argument, taskOrder) => { calls++; return result; };

            order.Run(exec);
            order.Run(exec);
            // The second Run and the later SetDone both come after the task is done, and the
            // asserts expect neither to change it.
            order.SetDone(TaskStatus.Timeout);

            Assert.Equal(1, calls);
            Assert.Equal(expected, order.TaskStatus);
            Assert.True(order.Done);
        }

        [Theory]
        [InlineData("ready", TaskStatus.Canceled)]
        [InlineData("running", TaskStatus.Aborted)]
        [InlineData("finished", TaskStatus.Completed)]
        public void CancelDependsOnState(string when, TaskStatus expected)
        {
            var order = new TaskOrderBase(TaskType.ExecuteCommand, null, 0);
            if (when == "ready")
            {
                order.Cancel();
            }
            order.Run((argument, taskOrder) =>
            {
                if (when == "running")
                {
                    taskOrder.Cancel();
                }
                return true;
            });
            if (when == "finished")
            {
                order.Cancel();
            }

            Assert.Equal(expected, order.TaskStatus);
            Assert.True(order.Done);
        }

        [Fact]
        public void ResetRearmsOnlyAFinishedTask()
        {
            var order = new TaskOrderBase(TaskType.ExecuteCommand, null, 0);
            var statusAfterResetWhileRunning = TaskStatus.NotDefined;

            order.Run((argument, taskOrder) =>
            {
                // The status is read right after Reset inside the running function and must still
                // be Running.
                taskOrder.Reset();
                statusAfterResetWhileRunning = taskOrder.TaskStatus;
                return true;
            });
            Assert.Equal(TaskStatus.Running, statusAfterResetWhileRunning);

            order.Reset();
            Assert.Equal(TaskStatus.Ready, order.TaskStatus);
            Assert.False(order.Done);
            // A false result from the function ends the re-armed task as UnknownError.
            order.Run((argument, taskOrder) => false);
            Assert.Equal(TaskStatus.UnknownError, order.TaskStatus);
        }
    }
}

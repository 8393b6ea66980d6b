/*
 * Starts the game to the map, then runs a server-time task and a coin purchase through the shared
 * TaskManager. It checks that the server time comes back and that the purchase reaches both the
 * server's stored user and the client user.
 */
using System;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Tasks;
using Xunit;

namespace Game.Tests
{
    public class TasksTests : GameTest
    {
        /// <summary>
        /// Subscribes before AddTask so the end event cannot be missed. It then polls until that
        /// event fires and fails the test if the result is not a T.
        /// </summary>
        private T Run<T>(ITask task) where T : TaskResult
        {
            TaskResult result = null;
            task.OnTaskEnded += r => result = r;
            TaskManager.Instance.AddTask(task);
            RunUntil(() => result != null);
            return Assert.IsAssignableFrom<T>(result);
        }

        [Fact]
        public void TasksOfEachShapeApplyWhatTheServerAnswers()
        {
            StartToMap();
            ZooServer.ZooUser stored = Server.Server.Find(BoardBehaviour.Instance.User.UserGuid.ToString());

            GetServerTimeTaskResult time = Run<GetServerTimeTaskResult>(new GetServerTimeTask());
            Assert.True(time.IsOK);
            Assert.False(string.IsNullOrEmpty(time.DateTimeServer));

            // With 500 stored coins, both the server copy and the client user must read 600
            // afterwards.
            float coins = stored.User.Coins;
            BuyResourcesTaskResult bought = Run<BuyResourcesTaskResult>(new BuyResourcesTask(new Currency { Coins = 100 }));
            Assert.True(bought.IsOK);
            Assert.Equal(coins + 100, stored.User.Coins);
            Assert.Equal(coins + 100, BoardBehaviour.Instance.User.Coins);
        }
    }
}

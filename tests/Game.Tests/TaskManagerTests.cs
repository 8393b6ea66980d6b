using System.IO;
using Framework.Utils.Tasks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TaskManagerTests : EngineTest
    {
        /// <summary>
        /// The manifest is an empty file, so this checks the download path and events, not the
        /// bundle content.
        /// </summary>
        [Fact]
        public void TaskRunsFromItsManifestDownloadToItsEndEvent()
        {
            string root = Path.Combine(DataPath, "bundles") + "/";
            Directory.CreateDirectory(root);
            File.WriteAllText(root + "Android", string.Empty);
            TaskManager taskManager = Put<TaskManager>();
            Put<AssetBundleManager>();

            bool? downloaded = null;
            TaskResult ended = null;
            DownloadAssetBundleTask task = new DownloadAssetBundleTask("file://" + root, "Android");
            task.OnDownloadFinish = success => downloaded = success;
            task.OnTaskEnded += result => ended = result;
            taskManager.AddTask(task);

            // After one frame the task must still be running, which shows that AddTask does not
            // finish it at once.
            Host.Frame();
            Assert.False(task.IsFinished());
            RunUntil(() => ended != null);

            Assert.True(downloaded);
            Assert.True(task.IsFinished());
        }
    }
}

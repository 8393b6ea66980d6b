using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts from an empty engine world with its own persistent data folder.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataPath;

        protected EngineTest()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "zoo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Host.Reset();
        }

        public virtual void Dispose()
        {
            Host.Reset();
        }

        /// <summary>
        /// A live object carrying a new T, as a scene would hold it.
        /// </summary>
        protected static T Put<T>() where T : Component
        {
            return new GameObject(typeof(T).Name).AddComponent<T>();
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after the given number of frames.
        /// </summary>
        protected static void RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int frame = 0; !condition(); frame++)
            {
                Assert.True(frame < maxFrames, "condition not met after " + maxFrames + " frames");
                Host.Frame();
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}

using System;
using System.IO;
using System.Threading;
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

        /// <summary>
        /// In a test against the server stand-in, its lock: the test holds it between frames, so
        /// what it reads of the server's store is never half-way through a command.
        /// </summary>
        protected static object BetweenFrames;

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
                Frames(1);
            }
        }

        /// <summary>
        /// Runs frames; the server stand-in works on the commands they send meanwhile.
        /// </summary>
        protected static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                if (BetweenFrames != null && Monitor.IsEntered(BetweenFrames))
                {
                    Monitor.Exit(BetweenFrames);
                }
                Host.Frame();
                Thread.Sleep(1);
                if (BetweenFrames != null)
                {
                    Monitor.Enter(BetweenFrames);
                }
            }
        }
    }
}

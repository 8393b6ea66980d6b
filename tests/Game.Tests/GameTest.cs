using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Framework.GUI;
using Framework.Network;
using Game.Screens;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// A test against the server stand-in, started in this process on a port of its own: this
    /// run's copy of the application's setting is pointed at it.
    /// </summary>
    public abstract class GameTest : EngineTest
    {
        protected readonly ServerHost Server = new ServerHost();

        protected GameTest()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string settings = Path.Combine(AppContext.BaseDirectory, "ApplicationVersion.json");
            File.WriteAllText(settings, Regex.Replace(File.ReadAllText(settings), @"127\.0\.0\.1:\d+", "127.0.0.1:" + port));
            Server.Start();
            BetweenFrames = Server.Sync;
        }

        /// <summary>
        /// The client's network thread outlives its scheduler by the message it may be sending; the
        /// server answers that one before it stops, as a listener closed under a request would
        /// answer it with an empty or error page.
        /// </summary>
        public override void Dispose()
        {
            Thread network = NetworkScheduler.Instance == null ? null
                : (Thread)typeof(NetworkScheduler).GetField("_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(NetworkScheduler.Instance);
            if (Monitor.IsEntered(BetweenFrames))
            {
                Monitor.Exit(BetweenFrames);
            }
            BetweenFrames = null;
            base.Dispose();
            network?.Join(10000);
            Server.Stop();
        }

        protected static bool Loaded<T>() where T : ScreenController, new()
        {
            T screen = ScreenManager.Instance.GetScreen<T>();
            return screen != null && ScreenManager.Instance.HasScreenFinishedLoading(screen);
        }

        /// <summary>
        /// The Player's boot, then a first start as a user goes through it: the welcome tips,
        /// the jungle biome, to the loaded map and HUD.
        /// </summary>
        protected void StartToMap()
        {
            Player.Program.Boot();
            RunUntil(() => Loaded<ScreenControllerCharacterTip>() && ScreenManager.Instance.IsScreenVisible<ScreenControllerCharacterTip>(), 900);
            RunUntil(() => { Host.Tap("_continueButton"); return !ScreenManager.Instance.IsScreenVisible<ScreenControllerCharacterTip>(); });
            RunUntil(() => Host.Tap("_buttonJungle"));
            RunUntil(() => Host.Tap("_buttonConfirmation"));
            RunUntil(() => Loaded<ScreenControllerMap>() && Loaded<ScreenControllerHUD>() && BoardBehaviour.Instance.ZooBoard != null, 900);
        }

        /// <summary>
        /// The tap's name for the balloon over a staff member's head.
        /// </summary>
        protected static string Balloon(string characterId)
        {
            int n = 0;
            foreach (GameObject balloon in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == "BalloonChracter(Clone)"))
            {
                n++;
                Framework.GUI.Controller.ControlInput input = balloon.transform.GetChild(1).GetComponent<Framework.GUI.Controller.ControlInput>();
                if (input != null && input.Tag is Game.Board.People.Person person && person.Archetype.Id == characterId)
                {
                    return "BalloonChracter(Clone)/Child1#" + n;
                }
            }
            return null;
        }
    }
}

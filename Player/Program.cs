using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Framework.Analytics;
using Framework.Audio;
using Framework.Containers;
using Framework.GameServices.Achievement;
using Framework.GameServices.IAP;
using Framework.GameServices.Leaderboard;
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.IO.DocumentService;
using Framework.Localize;
using Framework.Network;
using Framework.Social;
using Framework.Sound;
using Framework.Utils.Tasks;
using Game;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start. Unity would load the first scene and call its components; this puts up the boot
    /// objects that scene holds, runs the engine stand-in's frame loop at 30 frames a second, and
    /// reads typed commands from standard input: tap NAME [N], drag NAME TARGET, type NAME TEXT,
    /// slide NAME VALUE, press NAME (the mouse button held over it for a frame), pause, resume,
    /// cheats, removeusers, frames N, screen, quit.
    /// </summary>
    public static class Program
    {
        private const float FrameSeconds = 1f / 30f;

        public static int Main(string[] args)
        {
            Boot();

            BlockingCollection<string> commands = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            int framesToRun = 0;
            while (true)
            {
                Frame();
                if (framesToRun > 0)
                {
                    framesToRun--;
                    continue;
                }

                string command;
                if (commands.TryTake(out command))
                {
                    if (!Run(command, out framesToRun))
                    {
                        break;
                    }
                }
                else if (commands.IsCompleted)
                {
                    break;
                }
            }

            Host.Reset();
            return 0;
        }

        /// <summary>
        /// The boot objects, each on its own object as the first scene holds them: all are added
        /// before any wakes, their serialized fields linked to one another or filled blank as the
        /// scene would hold them; StartUp comes last so every manager is awake before it.
        /// </summary>
        public static void Boot()
        {
            System.Type[] boot =
            {
                typeof(ApplicationVersion), typeof(TaskManager), typeof(NetworkScheduler), typeof(DocumentService),
                typeof(LocalizeManager), typeof(ScreenManager), typeof(ControlInputBindings), typeof(AudioManager),
                typeof(ScreenManagerBindings), typeof(AudioManagerBindings), typeof(SoundManager), typeof(AssetBundleManager),
                typeof(GameObjectManager), typeof(GameObjectManagerBindings),
                typeof(AppStatsManager), typeof(AppStatsGameAnalytics), typeof(ZooPushNotificationsProxy), typeof(IAPProxy),
                typeof(FacebookProxy), typeof(GooglePlayProxy), typeof(AchievementProxy), typeof(LeaderboardProxy),
                typeof(NoConnectionHandler), typeof(MissionWatcher), typeof(ZooEventWatcher), typeof(FreeVideoWatcher),
                typeof(GeneticReserveWatcher), typeof(BonusInfoManager), typeof(UnityEngine.EventSystems.EventSystem), typeof(StartUp),
            };
            List<Component> components = new List<Component>();
            foreach (System.Type type in boot)
            {
                GameObject gameObject = new GameObject(type.Name);
                gameObject.SetActive(false);
                components.Add(gameObject.AddComponent(type));
            }
            foreach (Component component in components)
            {
                Host.FillBlankFields(component, components);
            }
            // The scene's analytics provider reports both screen views and events.
            foreach (Component component in components)
            {
                AppStatsGameAnalytics analytics = component as AppStatsGameAnalytics;
                if (analytics != null)
                {
                    analytics.EnablePageEvents = true;
                    analytics.EnableEvents = true;
                }
            }
            foreach (Component component in components)
            {
                component.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Runs one typed command; false for quit. frames N asks the loop to run N frames first.
        /// </summary>
        public static bool Run(string command, out int frames)
        {
            frames = 0;
            string[] parts = command.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return true;
            }
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "frames":
                    if (parts.Length < 2 || !int.TryParse(parts[1], out frames))
                    {
                        Console.WriteLine("usage: frames N");
                    }
                    break;
                case "tap":
                    // tap NAME N taps the N-th object of that name in the dump's order.
                    int nth = 1, counted;
                    string name = parts.Length < 2 ? null : parts[1];
                    int space = name == null ? -1 : name.LastIndexOf(' ');
                    if (space > 0 && int.TryParse(name.Substring(space + 1), out counted))
                    {
                        name = name.Substring(0, space);
                        nth = counted;
                    }
                    if (name == null || nth < 1)
                    {
                        Console.WriteLine("usage: tap NAME [N]");
                    }
                    else if (!Host.Tap(name, nth))
                    {
                        Console.WriteLine("no active object named " + name);
                    }
                    break;
                case "type":
                    string[] typed = parts.Length < 2 ? new string[0] : parts[1].Split(new[] { ' ' }, 2);
                    if (typed.Length < 2)
                    {
                        Console.WriteLine("usage: type NAME TEXT");
                    }
                    else if (!Host.TypeText(typed[0], typed[1]))
                    {
                        Console.WriteLine("no active input field named " + typed[0]);
                    }
                    break;
                case "press":
                    if (parts.Length < 2)
                    {
                        Console.WriteLine("usage: press NAME");
                    }
                    else if (!Host.Press(parts[1]))
                    {
                        Console.WriteLine("no active object named " + parts[1]);
                    }
                    break;
                case "slide":
                    string[] slid = parts.Length < 2 ? new string[0] : parts[1].Split(new[] { ' ' }, 2);
                    float value;
                    if (slid.Length < 2 || !float.TryParse(slid[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                    {
                        Console.WriteLine("usage: slide NAME VALUE");
                    }
                    else if (!Host.Slide(slid[0], value))
                    {
                        Console.WriteLine("no active slider named " + slid[0]);
                    }
                    break;
                // Developer tools the game's code opens nowhere (its developers reached them from
                // the editor): the cheats screen, on the menus channel it closes, and the removal
                // of the users listed in the working folder's file.
                case "cheats":
                    ScreenManager.Instance.ShowScreen(ScreenManager.Instance.LoadOrGetScreen<Game.Screens.ScreenControllerCheats>(false), new ScreenManager.ShowParameters(Game.Screens.ScreenChannels.MENUS));
                    break;
                case "removeusers":
                    new RemoveUsersFromFile();
                    break;
                case "pause":
                case "resume":
                    Host.Pause(parts[0] == "pause");
                    break;
                case "drag":
                    string[] names = parts.Length < 2 ? new string[0] : parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (names.Length != 2)
                    {
                        Console.WriteLine("usage: drag NAME TARGET");
                    }
                    else if (!Host.Drag(names[0], names[1]))
                    {
                        Console.WriteLine("no active object named " + names[0] + " or " + names[1]);
                    }
                    break;
                case "screen":
                    GameObject screens = GameObject.Find("Screens");
                    Console.Write(screens != null ? Host.Dump(screens) : string.Empty);
                    Console.WriteLine(".");
                    break;
                default:
                    Console.WriteLine("commands: tap NAME [N], drag NAME TARGET, type NAME TEXT, slide NAME VALUE, press NAME, pause, resume, cheats, removeusers, frames N, screen, quit");
                    break;
            }
            return true;
        }

        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double _nextFrame;

        private static void Frame()
        {
            Host.Frame(FrameSeconds);
            _nextFrame += FrameSeconds;
            double wait = _nextFrame - Clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            else
            {
                _nextFrame = Clock.Elapsed.TotalSeconds;
            }
        }
    }
}

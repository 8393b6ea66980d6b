// Stand-in for the game's server, run as its own program: listens until Ctrl+C or the end of
// standard input. An argument, a port or a URL, replaces the settings' address.
using System;
using System.Threading;

public static class Program
{
    public static int Main(string[] args)
    {
        ServerHost host = new ServerHost();
        int port;
        if (args.Length > 0 && int.TryParse(args[0], out port))
        {
            host.Start(port);
        }
        else if (args.Length > 0)
        {
            host.Start(args[0]);
        }
        else
        {
            host.Start();
        }
        Console.WriteLine("Server listening on " + host.URL);

        ManualResetEvent stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        Thread input = new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); });
        input.IsBackground = true;
        input.Start();
        stop.WaitOne();
        host.Stop();
        return 0;
    }
}

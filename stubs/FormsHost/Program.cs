// Stands in for the Android device and its Xamarin.Forms platform: the phone itself, run as
// `mono FormsHost.exe`. It starts the app, prints the screen, then takes one command a line on
// stdin and prints what each shows; between commands the phone's main thread keeps running.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace FormsHost
{
    static class Program
    {
        static int Main()
        {
            var host = new Host();
            try
            {
                host.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Console.WriteLine("(the app failed to start: " + e.Message + ")");
                return 1;
            }
            Console.WriteLine(host.Show());

            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            while (!host.HasQuit)
            {
                if (!commands.TryTake(out string command, 50))
                {
                    if (commands.IsCompleted)
                        command = "quit";
                    else
                    {
                        host.Pump();
                        continue;
                    }
                }
                string output = host.Command(command);
                if (output.Length > 0)
                    Console.WriteLine(output);
            }
            host.Dispose();
            return 0;
        }
    }
}

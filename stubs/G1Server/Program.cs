// Stand-in for the G1 server: `mono G1Server.exe [--port N] [--data FILE]` serves on 127.0.0.1 until its
// standard input closes or it is killed.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace G1Server
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 0;
            string data = Server.DefaultDataFile;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: G1Server.exe [--port N] [--data FILE]");
                    return 2;
                }
            }

            var server = new Server(data);
            server.Start(port);
            Console.WriteLine("listening on " + server.BaseUrl + "/");
            Console.Out.Flush();

            // A parent that gives us a pipe stops us by closing it. Started with stdin on /dev/null
            // (a background job of a script), that would end at once: then only a kill stops us.
            if (StdinIsDevNull())
                Thread.Sleep(Timeout.Infinite);
            else
                while (Console.In.ReadLine() != null) { }

            server.Stop();
            return 0;
        }

        [DllImport("libc", SetLastError = true)]
        static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        static bool StdinIsDevNull()
        {
            try
            {
                var buffer = new byte[256];
                long n = (long)readlink("/proc/self/fd/0", buffer, (IntPtr)buffer.Length);
                return n > 0 && Encoding.UTF8.GetString(buffer, 0, (int)n) == "/dev/null";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

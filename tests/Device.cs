using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the device stand-in (stubs/device/device.py) once for the whole run, on a free TCP
    /// port, UDP 4096 (where the SDKs send their search) and a pty for serial.
    /// </summary>
    public static class Device
    {
        private static Process process;
        public static int Port { get; private set; }
        public static string Pty { get; private set; }
        public static string Folder { get; private set; }
        public static string Root { get; } = FindRoot();

        private static string FindRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Robotics.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static void Start()
        {
            if (process != null && !process.HasExited)
                return;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Folder = Path.Combine(Path.GetTempPath(), "device-" + Port);
            process = Process.Start(new ProcessStartInfo("python3",
                $"-u \"{Path.Combine(Root, "stubs/device/device.py")}\" --port {Port} --pty --exit-with-parent --dir \"{Folder}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(); } catch { } };
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("listening"))
                if (line.StartsWith("pty "))
                    Pty = line.Substring(4).Trim();
            if (line == null)
                throw new InvalidOperationException("the device stand-in did not start");
        }

        /// <summary>A socket connected to the stand-in.</summary>
        public static Socket Connect()
        {
            Start();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, Port);
            return socket;
        }
    }
}

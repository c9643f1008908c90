using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the device stand-in (stubs/device/device.py) on a free TCP port, UDP 4096 (where the
    /// SDKs send their search) and a pty for serial; it is started again only to change between
    /// Dorrovan.SDK2's firmware and the legacy one (--legacy) that Dorrovan.SDK reads.
    /// </summary>
    public static class Device
    {
        private static Process process;
        private static bool legacy;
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

        public static void Start(bool legacy = false)
        {
            if (process != null && !process.HasExited)
            {
                if (Device.legacy == legacy)
                    return;
                process.Kill();
                process.WaitForExit();
            }
            if (process == null) // once: it stops whichever stand-in runs at exit
                AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(); } catch { } };
            Device.legacy = legacy;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Folder = Path.Combine(Path.GetTempPath(), "device-" + Port);
            process = Process.Start(new ProcessStartInfo("python3",
                $"-u \"{Path.Combine(Root, "stubs/device/device.py")}\" --port {Port} --pty --exit-with-parent --dir \"{Folder}\"" + (legacy ? " --legacy" : ""))
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("listening"))
                if (line.StartsWith("pty "))
                    Pty = line.Substring(4).Trim();
            if (line == null)
                throw new InvalidOperationException("the device stand-in did not start");
        }

        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);

        /// <summary>
        /// A new pty of a test's own, for a peer that answers as the stand-in does not: returns its
        /// master end, and in name the serial port name of its other end.
        /// </summary>
        public static int OpenPty(out string name)
        {
            int master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
            grantpt(master);
            unlockpt(master);
            name = Marshal.PtrToStringAnsi(ptsname(master));
            return master;
        }

        public static int Read(int fd, byte[] buffer) => (int)read(fd, buffer, (IntPtr)buffer.Length);

        public static void Write(int fd, byte[] buffer) => write(fd, buffer, (IntPtr)buffer.Length);

        public static void Close(int fd) => close(fd);

        /// <summary>A socket connected to the stand-in.</summary>
        public static Socket Connect(bool legacy = false)
        {
            Start(legacy);
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, Port);
            return socket;
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iMiniArchiver.Tests
{
    /// <summary>
    /// Starts the stand-in WormRaid server on a free port, points the configuration at it (the
    /// user's settings are put back at the end), and runs the built program under Mono as its
    /// users start it.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        internal const string DefaultPassword = "Link-Pass42!";
        private readonly Process _server;
        private readonly ConfigurationHolder _usersSettings = new ConfigurationHolder();

        internal string Work { get; private set; }
        internal string Storage { get; private set; }
        internal string Host { get; private set; }

        public ProgramFixture()
        {
            Work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iMiniArchiver.Tests." + Guid.NewGuid().ToString("N"))).FullName;
            Storage = Path.Combine(Work, "storage");
            int port = FreePort();
            Host = "http://127.0.0.1:" + port + "/";
            ProcessStartInfo start = new ProcessStartInfo("mono", Quote(Beside("WormRaidServer.exe")) + " " + port + " " + Quote(Storage));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            _server = Process.Start(start);
            _server.StandardOutput.ReadLine(); // it says so once it listens
            Configure(Host);
        }

        public void Dispose()
        {
            _server.Kill();
            _usersSettings.Save();
            Directory.Delete(Work, true);
        }

        internal static void Configure(string host)
        {
            ConfigurationHolder config = ConfigurationHolder.Instance;
            config.Host = host;
            config.UserName = "archiver";
            config.Password = "secret";
            config.DefaultPassword = DefaultPassword;
            config.RetentionDays = 0;
            config.Save();
        }

        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Work, Guid.NewGuid().ToString("N"))).FullName;
        }

        internal string NewFile(string name, string content)
        {
            string file = Path.Combine(NewFolder(), name);
            File.WriteAllText(file, content);
            return file;
        }

        /// <summary>
        /// Saves the file as the given version of its link, as SaveControl does, and returns the link.
        /// </summary>
        internal static string Save(string file, int version)
        {
            string link = String.Format("{0}.{1:D5}{2}", file, version, Program.FILE_EXTENSION);
            Archiver archiver = new Archiver();
            archiver.FileName = file;
            archiver.Password = DefaultPassword;
            archiver.CheckHash = true;
            archiver.ExpectedLinkFile = link;
            archiver.DoSave();
            return link;
        }

        /// <summary>
        /// Starts the program: mono iMiniArchiver.exe with the arguments, in the given folder.
        /// </summary>
        internal static Process Start(string workingDirectory, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", Quote(Beside("iMiniArchiver.exe")) + " " + String.Join(" ", Array.ConvertAll(args, Quote)));
            start.UseShellExecute = false;
            start.WorkingDirectory = workingDirectory;
            return Process.Start(start);
        }

        internal static int Run(params string[] args)
        {
            return Exit(Start(Path.GetTempPath(), args));
        }

        internal static int Exit(Process process)
        {
            if (!process.WaitForExit(60000))
            {
                process.Kill();
                Assert.Fail("the program did not end");
            }
            return process.ExitCode;
        }

        internal static void WaitForWindow(string title)
        {
            for (int i = 0; Exit(Xdotool("search --onlyvisible --name " + Quote("^" + title + "$"))) != 0; i++)
            {
                Assert.True(i < 60, "no window '" + title + "'");
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Types the keys into the program's window of that title, as a user would, once the
        /// window has been up for a moment.
        /// </summary>
        internal static void Keys(string title, params string[] keys)
        {
            WaitForWindow(title);
            Thread.Sleep(1000);
            // xdotool may report the window gone that the keys closed
            Exit(Xdotool("search --onlyvisible --name " + Quote("^" + title + "$") + " windowfocus key --delay 100 " + String.Join(" ", keys)));
        }

        private static Process Xdotool(string args)
        {
            ProcessStartInfo start = new ProcessStartInfo("xdotool", args);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            return Process.Start(start);
        }

        private static string Beside(string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        private static string Quote(string arg)
        {
            return "\"" + arg + "\"";
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}

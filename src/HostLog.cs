using System;
using System.IO;

namespace SealWebHost
{
    /// <summary>
    /// Appends each entry to as many as three log folders, so a line still lands somewhere when one
    /// of them is missing or not writable.
    /// </summary>
    internal static class HostLog
    {
        private static readonly object SyncRoot = new object();

        public static void Write(string message)
        {
            Write(message, null);
        }

        public static void Write(string message, Exception exception)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message);
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }

            // The lock stops threads in this process from interleaving lines in the same file.
            // Other processes writing the same file are not serialized.
            lock (SyncRoot)
            {
                string localAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (!string.IsNullOrEmpty(localAppDataDir))
                {
                    TryWriteToDirectory(Path.Combine(localAppDataDir, "TELVILORClientTool", "Log"), line);
                }

                // This runs whether or not the per-user write above succeeded.
                TryWriteToDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"), line);

                DirectoryInfo current = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // When the executable runs from a folder named WebHost, the entry is also copied
                // to the parent folder's Log directory.
                if (string.Equals(current.Name, "WebHost", StringComparison.OrdinalIgnoreCase) && current.Parent != null)
                {
                    TryWriteToDirectory(Path.Combine(current.Parent.FullName, "Log"), line);
                }
            }
        }

        private static void TryWriteToDirectory(string logDir, string line)
        {
            // Logging failures are swallowed so that a bad log location never breaks the caller.
            try
            {
                WriteToDirectory(logDir, line);
            }
            catch
            {
            }
        }

        private static void WriteToDirectory(string logDir, string line)
        {
            Directory.CreateDirectory(logDir);
            File.AppendAllText(Path.Combine(logDir, "SealWebHost.log"), line + Environment.NewLine);
        }
    }
}

using System;
using System.IO;

namespace SealWebHost
{
    internal sealed class SealHostOptions
    {
        public string Mode { get; private set; }
        public string Title { get; private set; }
        public string Url { get; private set; }
        public string FilePath { get; private set; }

        /// <summary>
        /// Only the first argument selects the mode, ignoring case. A missing, null or unrecognized
        /// value falls back to standard. Mode is always stored as a lowercase literal, so later
        /// comparisons see one spelling.
        /// </summary>
        public static SealHostOptions FromArgs(string[] args)
        {
            string mode = args != null && args.Length > 0 ? args[0] : "standard";
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            if (string.Equals(mode, "level2", StringComparison.OrdinalIgnoreCase))
            {
                return new SealHostOptions
                {
                    Mode = "level2",
                    Title = "二级制章",
                    Url = "http://level2make.sealservice.example:30607/ESS/#/login",
                    FilePath = null
                };
            }

            if (string.Equals(mode, "dianju", StringComparison.OrdinalIgnoreCase))
            {
                return new SealHostOptions
                {
                    Mode = "dianju",
                    Title = "点聚授权",
                    Url = "http://auth.dianju.cn/KeyAuth/module/login/login.html",
                    FilePath = null
                };
            }

            // In standard mode Url and FilePath hold the same local path under the base directory.
            // The other modes leave FilePath null, and the startup log uses that to pick which
            // target to show.
            string file = Path.Combine(baseDir, "Web", "SealIssue", "standard-seal-issue.html");
            return new SealHostOptions
            {
                Mode = "standard",
                Title = "标准印章发放",
                Url = file,
                FilePath = file
            };
        }
    }
}

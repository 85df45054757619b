using System;

namespace Ixtarex.Toolbar.Client.Integration.Altatec
{
    /// <summary>
    /// Bound from the "altatec" configuration section. The defaults apply whenever a key is absent.
    /// </summary>
    public class AltatecConfiguration
    {
        public static string ConfigurationKey => ConfigurationHelper.CreateConfigurationSectionName("altatec");

        public string DatabaseName { get; set; }

        /// <summary>
        /// Defaults to 10 seconds.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The full pipe path. It is compared case-insensitively against the entries listed under
        /// \\.\pipe\, so it must keep that prefix.
        /// </summary>
        public string PipeName { get; set; } = @"\\.\pipe\transactionimclientservice";

        /// <summary>
        /// Matched as a case-insensitive substring of running process names.
        /// </summary>
        public string AltatecWebProcessName { get; set; } = "ALTATECWeb";
    }
}

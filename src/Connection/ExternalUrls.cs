using System;
using Dorlavik.Properties;

namespace Dorlavik.Connection
{
    public static class ExternalUrls
    {
        /// <summary>
        /// The licence service's base address, from the settings.
        /// </summary>
        public static String Domain
        {
            get { return Settings.Default.LicenceServiceUrl; }
        }

        /// <summary>
        /// {0} MAC address, {1} product key.
        /// </summary>
        public static String TrialDaysReamining
        {
            get { return Domain + "trial?mac={0}&key={1}"; }
        }

        /// <summary>
        /// {0} MAC address, {1} whole product key, {2} its last segment.
        /// </summary>
        public static String FullDaysReamining
        {
            get { return Domain + "full?mac={0}&key={1}&segment={2}"; }
        }
    }
}

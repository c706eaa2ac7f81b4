using System;
using System.Net.NetworkInformation;
using Dorlavik.Antivirus;
using Dorlavik.Connection;
using Dorlavik.Logs;

namespace Dorlavik.ApplicationRequirement
{
    public class InternetConnectionAndWebRequest
    {
        /// <summary>
        /// The MAC address of the first operational network interface that isn't loopback.
        /// </summary>
        public String GetMacAddress()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        return nic.GetPhysicalAddress().ToString();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CreateLogFile("InternetConnectionAndWebRequest-GetMacAddress" + ex.Message);
            }
            return String.Empty;
        }

        /// <summary>
        /// Whether the licence service answers.
        /// </summary>
        public Boolean CheckInternet()
        {
            return ApplicationActivation.RemoteFileExists(ExternalUrls.Domain);
        }

        /// <summary>
        /// The response text, "" on failure.
        /// </summary>
        public String GetWebRequest(String url)
        {
            return ApplicationActivation.GetResponse(url);
        }
    }
}

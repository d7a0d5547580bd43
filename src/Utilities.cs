/*
 * Reads ScanMail settings from the local machine registry to find the local Exchange Web Services
 * endpoint, to choose how many mails to load per round, and to throttle the calling thread's CPU
 * use. The throttling settings are cached in static fields and refreshed at most every ten seconds
 * under a lock. Each worker thread keeps its own previous processor time and passes it back on
 * every call. Read failures are logged, and the code falls back to a default or to the earlier
 * cached values.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading;
using AlmeZo.SMEX.Utilities;
using System.Net.NetworkInformation;
using System.Net;

namespace hookE15Store
{
	class Utilities
	{
        #region Member Constants

        // Registry settings for mail load number
        private const int DEFAULT_MAIL_LOAD_NUMBER_IN_A_ROUND = 1;
        private const string REGISTRY_KEY_EWS_MAIL_LOAD_NUMBER = "EWSMailLoadNumber";

        // Registry settings for SMEX installation path
        public const string SMEX_REGISTRY_LOCATION = @"SOFTWARE\AlmeZo\ScanMail For Exchange\CurrentVersion";

		// For checking .Net Framework 4.0 Full
		public const string REGISTRY_KEY_DOTNET_FRAMEWORK_V40FULL_PATH = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        // For checking if TLS1.2 is support
        public const string REGISTRY_KEY_TLS12_PATH = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server";

        #endregion // Member Constants

        #region Interop

		/// <summary>
		/// Returns the operating system thread id, which is what ProcessThread.Id holds; the
		/// managed thread id would not match it.
		/// </summary>
		[DllImport("Kernel32", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
		public static extern int GetCurrentWin32ThreadId();

		#endregion // Interop

        #region Static Methods

        /// <summary>
        /// Call this once per work loop with the same variable. The first call only records the
        /// thread's processor time; later calls measure the time used since the previous call and
        /// sleep in proportion. Returns true in every case.
        /// </summary>
        public static bool CpuUsageControl(ref TimeSpan prevThreadTime)
		{
			// The lock stops two threads from refreshing the cached settings at once. The settings
			// are read outside it.
			lock (lockObj)
			{
				GetFeatureRequiredInfo();
			}

			if (m_cpuUsageSwitch > 0)
			{
				int curWin32ThreadId = GetCurrentWin32ThreadId();

				// If no process thread matches the current OS id, nothing is measured and there is
				// no sleep.
				foreach (System.Diagnostics.ProcessThread thr in System.Diagnostics.Process.GetCurrentProcess().Threads)
				{
					if (thr.Id == curWin32ThreadId)
					{
						// A zero value marks the first call: it becomes the baseline and there is
						// no sleep.
						if (prevThreadTime.Ticks == 0)
						{
							prevThreadTime = thr.TotalProcessorTime;
						}
						else
						{
							TimeSpan curThreadTime = thr.TotalProcessorTime;
							utilDebug.LogMsg("currProcessorTime = " + curThreadTime.TotalMilliseconds.ToString(), "hookE15Store.Main()");
							utilDebug.LogMsg("previousThreadTime = " + prevThreadTime.TotalMilliseconds.ToString(), "hookE15Store.Main()");
							TimeSpan timeSpent = curThreadTime.Subtract(prevThreadTime);
							prevThreadTime = curThreadTime;
							utilDebug.LogMsg("Thread time spent in this loop: " + timeSpent.TotalMilliseconds.ToString(), "hookE15Store.Main()");

							// Sleep is set so that busy time over busy plus sleep equals the
							// limit. Example: 300 ms spent at a 25 percent limit gives 300 / 25 *
							// 75 = 900 ms of sleep. A limit of zero or less switches the control
							// off when it is read, so it never gets here.
							int sleepMSec = (int)(timeSpent.TotalMilliseconds / m_cpuUsage * (100 - m_cpuUsage));
							utilDebug.LogMsg("Sleep this thread for " + sleepMSec.ToString() + " milliseconds", "Utilities.CpuUsageControl()");
							Thread.Sleep(sleepMSec);
						}

						break;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Takes the base address from LocalEwsPos, or from this machine's FQDN on port 444 when
		/// that value is absent, then appends the EWS path. A missing settings key, a value that is
		/// not a string, or any other exception gives the localhost address instead.
		/// </summary>
		public static string GetLocalEWSPos()
		{
			string ews = string.Empty;
			try
			{
				using (RegistryKey settingsKey = Registry.LocalMachine.OpenSubKey(SMEX_REGISTRY_LOCATION, true))
				{
					object value = settingsKey.GetValue("LocalEwsPos");
					if (value == null)
					{
						ews = "https://" + GetLocalFQDN() + ":444";
					}
					else
					{
						ews = (string) value;
					}
				}

				ews += "/EWS/Exchange.asmx";
			}
			catch(Exception e)
			{
				utilDebug.LogException(e, "Utilities.GetLocalEWSPos()");
				ews = "https://localhost:444/EWS/Exchange.asmx";
			}

			utilDebug.LogMsg("Local EWS: " + ews, "Utilities.GetLocalEWSPos()");
			return ews;
		}

        /// <summary>
        /// Adds the domain unless the host name already ends with it, compared without regard to
        /// case; host mx01 and domain corp.local give mx01.corp.local. With no domain the bare host
        /// name is returned, and if the host name can't be read the result is localhost.
        /// </summary>
        private static string GetLocalFQDN()
        {
            string domainName = string.Empty;

            try
            {
                domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch { }

            string hostName = "localhost";
            try
            {
                hostName = Dns.GetHostName();
                if (!string.IsNullOrEmpty(domainName))
                {
                    if (!hostName.ToLowerInvariant().EndsWith("." + domainName.ToLowerInvariant()))
                    {
                        hostName = hostName + "." + domainName;
                    }
                }
            }
            catch
            {
                hostName = "localhost";
            }

            return hostName;
        }

        /// <summary>
        /// The registry value must be a DWORD. A value of any other type fails the cast and gives
        /// the default of 1, as a missing key does.
        /// </summary>
        public static int GetMailLoadNumber()
        {
            int mailLoadNum = DEFAULT_MAIL_LOAD_NUMBER_IN_A_ROUND;

            try
            {
                using (RegistryKey settingsKey = Registry.LocalMachine.OpenSubKey(SMEX_REGISTRY_LOCATION, true))
                {
                    object value = settingsKey.GetValue(REGISTRY_KEY_EWS_MAIL_LOAD_NUMBER);
                    if (value != null)
                    {
                        mailLoadNum = (int)value;
                    }
                }
            }
            catch (Exception e)
            {
                utilDebug.LogException(e, "Utilities.GetMailLoadNumber()");
                mailLoadNum = DEFAULT_MAIL_LOAD_NUMBER_IN_A_ROUND;
            }

            utilDebug.LogMsg("Mail load number: " + mailLoadNum, "Utilities.GetMailLoadNumber()");
            return mailLoadNum;
        }

		/// <summary>
		/// Refreshes when more than ten seconds have passed since the last successful refresh; the
		/// zero initial timestamp makes the first call refresh. A missing value fails its int cast
		/// and the exception is caught, so throttling stays off until both values exist. Returns
		/// true in every case.
		/// </summary>
		private static bool GetFeatureRequiredInfo()
		{
			TimeSpan currTimeSpn = new TimeSpan(DateTime.Now.Ticks);
			if ((currTimeSpn.Subtract(m_lastGetInfoTime)).TotalSeconds > 10)
			{
				try
				{
					m_coreNum = Environment.ProcessorCount;
					utilDebug.LogMsg("Processor num: " + m_coreNum.ToString(), "Utilities.GetFeatureRequiredInfo()");

					using (RegistryKey settingsKey = Registry.LocalMachine.OpenSubKey(SMEX_REGISTRY_LOCATION, true))
					{
						int cpuUsageSwitch = (int) settingsKey.GetValue("CpuUsageControlSwitch");
						m_cpuUsage = (int)settingsKey.GetValue("CpuUsageMsSs");
						m_cpuUsageSwitch = m_cpuUsage > 0 ? cpuUsageSwitch : 0;
					}

					utilDebug.LogMsg("CPU usage switch: " + m_cpuUsageSwitch.ToString(), "Utilities.GetFeatureRequiredInfo()");
					utilDebug.LogMsg("CPU usage: " + m_cpuUsage.ToString(), "Utilities.GetFeatureRequiredInfo()");

					// The fields and the timestamp are set only after both values are read. After a
					// failure the next call retries, and the earlier values stay in effect. A limit
					// of zero or less switches the control off.
					m_lastGetInfoTime = currTimeSpn;
                }
                catch (Exception ex)
                {
                    utilDebug.LogException(ex, "Utilities.GetFeatureRequiredInfo()");
                }
            }

            return true;
		}

        #endregion // Static Methods

        #region Member Fields

		static object lockObj = new object();
		static int m_coreNum;
		static int m_cpuUsageSwitch;
		static int m_cpuUsage;
		static TimeSpan m_lastGetInfoTime = TimeSpan.Zero;
		
		#endregion // Member Fields
	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace hookE15Store.Tests
{
	/// <summary>
	/// The jobs of Utilities, run against the settings key in the registry. All of them share the
	/// one key, so they stay in this class, where none runs in parallel with another.
	/// </summary>
	public class UtilitiesTests : IDisposable
	{
		public UtilitiesTests()
		{
			Dispose();
		}

		public void Dispose()
		{
			Registry.LocalMachine.DeleteSubKeyTree(Utilities.SMEX_REGISTRY_LOCATION, false);
		}

		static RegistryKey CreateKey()
		{
			return Registry.LocalMachine.CreateSubKey(Utilities.SMEX_REGISTRY_LOCATION);
		}

		[Fact]
		public void GetLocalEWSPos_AppendsThePathToLocalEwsPos()
		{
			CreateKey().SetValue("LocalEwsPos", "https://mail.example.test:8443");

			Assert.Equal("https://mail.example.test:8443/EWS/Exchange.asmx", Utilities.GetLocalEWSPos());
		}

		[Fact]
		public void GetLocalEWSPos_UsesTheHostNameWithoutLocalEwsPos()
		{
			CreateKey().Close();

			string ews = Utilities.GetLocalEWSPos();

			Assert.StartsWith("https://" + Dns.GetHostName(), ews);
			Assert.EndsWith(":444/EWS/Exchange.asmx", ews);
		}

		[Fact]
		public void GetLocalEWSPos_FallsBackToLocalhostAndLogsWithoutTheKey()
		{
			StringWriter log = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(log);
			Trace.Listeners.Add(listener);
			try
			{
				Assert.Equal("https://localhost:444/EWS/Exchange.asmx", Utilities.GetLocalEWSPos());
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}

			Assert.Contains("Utilities.GetLocalEWSPos(): System.NullReferenceException", log.ToString());
			Assert.Contains("Utilities.GetLocalEWSPos(): Local EWS: https://localhost:444/EWS/Exchange.asmx", log.ToString());
		}

		[Fact]
		public void GetMailLoadNumber_ReadsADwordAndGivesOneForAString()
		{
			CreateKey().SetValue("EWSMailLoadNumber", 7, RegistryValueKind.DWord);
			Assert.Equal(7, Utilities.GetMailLoadNumber());

			CreateKey().SetValue("EWSMailLoadNumber", "7");
			Assert.Equal(1, Utilities.GetMailLoadNumber());
		}

		[Fact]
		public void CpuUsageControl_SwitchedOffReturnsWithoutABaseline()
		{
			// A failed read keeps the earlier, switched-off settings; a read holds for 10 s, so it
			// comes first.
			CreateKey().SetValue("CpuUsageControlSwitch", 1, RegistryValueKind.DWord);
			TimeSpan prevThreadTime = TimeSpan.Zero;
			Assert.True(Utilities.CpuUsageControl(ref prevThreadTime));
			Assert.Equal(TimeSpan.Zero, prevThreadTime);

			CreateKey().SetValue("CpuUsageControlSwitch", 0, RegistryValueKind.DWord);
			CreateKey().SetValue("CpuUsageMsSs", 25, RegistryValueKind.DWord);
			Assert.True(Utilities.CpuUsageControl(ref prevThreadTime));
			Assert.Equal(TimeSpan.Zero, prevThreadTime);

			// A limit of zero switches the control off. The timestamp is reset so the key is reread.
			typeof(Utilities).GetField("m_lastGetInfoTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, TimeSpan.Zero);
			CreateKey().SetValue("CpuUsageControlSwitch", 1, RegistryValueKind.DWord);
			CreateKey().SetValue("CpuUsageMsSs", 0, RegistryValueKind.DWord);
			Assert.True(Utilities.CpuUsageControl(ref prevThreadTime));
			Assert.Equal(TimeSpan.Zero, prevThreadTime);
		}
	}
}

using System;
using System.Diagnostics;

namespace hookE15Store
{
	/// <summary>
	/// Stands in for the library's caller: prints the settings it reads, then throttles three
	/// rounds of busy work.
	/// </summary>
	class Program
	{
		static void Main()
		{
			Trace.Listeners.Add(new ConsoleTraceListener());
			Console.WriteLine("EWS endpoint: " + Utilities.GetLocalEWSPos());
			Console.WriteLine("Mail load number: " + Utilities.GetMailLoadNumber());

			TimeSpan prevThreadTime = TimeSpan.Zero;
			for (int round = 1; round <= 3; round++)
			{
				double sum = 0;
				for (int i = 0; i < 20000000; i++)
				{
					sum += Math.Sqrt(i);
				}

				Utilities.CpuUsageControl(ref prevThreadTime);
				Console.WriteLine("Round " + round + " done");
			}
		}
	}
}

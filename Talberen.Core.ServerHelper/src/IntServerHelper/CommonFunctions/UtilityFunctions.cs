/*
 * Reads CPU and memory figures from Windows performance counters and finds the host's IPv4
 * address. Each helper is static and stands alone, with no shared state.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Talberen.Core.IntServerHelper.CommonFunctions
{
    public class UtilityFunctions
    {
        public static int GetCpuUsage()
        {
            float cpuUsage = 0;

            PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            // The first NextValue only primes the counter, because a rate counter needs two
            // samples; the one-second sleep sets the span the second reading covers.
            cpuCounter.NextValue();
            System.Threading.Thread.Sleep(1000);
            // The _Total instance is already an average across all processors, so a raw reading of
            // 80 is reported as 80.
            cpuUsage = cpuCounter.NextValue();

            // The cast truncates, so a reading of 37.9 returns 37.
            return (int)cpuUsage;
        }

        public static string GetIPAddress()
        {
            IPHostEntry Host;
            string Hostname = string.Empty;
            Host = Dns.GetHostEntry(Dns.GetHostName());
            // Each IPv4 match overwrites the previous one, so the last in AddressList wins; with
            // none, the empty string is returned.
            foreach (IPAddress IP in Host.AddressList)
            {
                if (IP.AddressFamily == AddressFamily.InterNetwork)
                {
                    Hostname = IP.ToString();
                }
            }

            return Hostname;
        }

        public static int GetMemoryUsage()
        {
            int memoryUsage = 0;
            // Any counter failure is swallowed, and the result stays 0.
            try
            {
                Process proc = Process.GetCurrentProcess();
                PerformanceCounter wrkingSet2 = new PerformanceCounter();
                wrkingSet2.CategoryName = "Process";
                wrkingSet2.CounterName = "Working Set - Private";
                wrkingSet2.InstanceName = proc.ProcessName;
                // Convert.ToInt32 rounds the float, then integer division scales it down, e.g.
                // 52224000 gives 51.
                memoryUsage = Convert.ToInt32(wrkingSet2.NextValue()) / 1024000;
                wrkingSet2.Close();
                wrkingSet2.Dispose();
            }
            catch { }

            return memoryUsage;
        }

    }
}

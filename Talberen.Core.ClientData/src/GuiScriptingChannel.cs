/*
 * Starts and stops a separate SapGuiScriptingServer executable kept in a subfolder next to this
 * assembly. StartguiScriptingServer launches it hidden, passing the identifier and mode on its
 * command line. It records the process id in a static field shared by every caller and returns
 * that id, or -1 on failure. StopGuiScriptingServer takes such an id and kills the matching
 * process; both methods log exceptions instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;

namespace Talberen.Core.ClientData
{
    /// <summary>
    /// This class provides the channel to communication with the server process
    /// </summary>
    public sealed class GuiScriptingChannel
    {
        /// <summary>
        /// Id of the most recently started server. It is 0 until a start succeeds, keeps its value
        /// after a failed start, and isn't cleared when the server is stopped.
        /// </summary>
        private static int currentSapGuiScriptingServerId = 0;

        public static int CurrentSapGuiScriptingServerId
        {
            get { return GuiScriptingChannel.currentSapGuiScriptingServerId; }
        }

        /// <summary>
        /// All members are static, so the private constructor keeps the class from being
        /// instantiated.
        /// </summary>
        private GuiScriptingChannel()
        {
        }

        public static int StartguiScriptingServer(string identifier, bool isRecordingMode)
        {
            try
            {
                // CodeBase is a file URI, so Uri.LocalPath turns it into a file-system path before
                // the folder is taken.
                string exeLocation = Path.GetDirectoryName(new Uri(typeof(GuiScriptingChannel).Assembly.CodeBase).LocalPath);

                string exePath = Path.Combine(exeLocation, @"SapGuiScriptingServer\SapGuiScriptingServer.exe");

                using (System.Diagnostics.Process ipcServerEXE = new Process())
                {
                    ipcServerEXE.StartInfo.FileName = exePath;
                    ipcServerEXE.StartInfo.UseShellExecute = false;
                    ipcServerEXE.StartInfo.CreateNoWindow = true;
                    ipcServerEXE.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    ipcServerEXE.StartInfo.Arguments = GetCommandLineParamsForServerProcess(identifier, isRecordingMode);

                    // From major version 6 on, the runas verb is set when the current user is in
                    // the Administrators role.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        WindowsIdentity identity = WindowsIdentity.GetCurrent();
                        WindowsPrincipal principal = new WindowsPrincipal(identity);
                        if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                        {
                            ipcServerEXE.StartInfo.Verb = "runas";
                        }
                    }
                    ipcServerEXE.Start();

                    // The id is read before the using block disposes the Process object. Disposing
                    // releases only the handle, and the server keeps running.
                    currentSapGuiScriptingServerId = ipcServerEXE.Id;
                    return ipcServerEXE.Id;
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception thrown in starting gui scripting server :", ex);
            }
            // Reached only after an exception; the stored id keeps its earlier value.
            return -1;
        }

        /// <summary>
        /// This will stop sap gui scripting server
        /// </summary>
        public static void StopGuiScriptingServer(int processID)
        {
            try
            {
                // Zero and negative ids are ignored, including the -1 that a failed start returns.
                if (processID <= 0)
                {
                    return;
                }

                // Only processes with this image name are searched, so an id that now belongs to
                // another program is never killed.
                Process[] sapGuiScriptingServers = System.Diagnostics.Process.GetProcessesByName(@"SapGuiScriptingServer");
                if (sapGuiScriptingServers != null && sapGuiScriptingServers.Length > 0)
                {
                    foreach (System.Diagnostics.Process sapGuiServer in sapGuiScriptingServers)
                    {
                        if (sapGuiServer.Id == processID)
                        {
                            sapGuiServer.Kill();
                            // Polls HasExited with no sleep or timeout, so the call blocks until
                            // the process is gone.
                            while (!sapGuiServer.HasExited)
                            {
                                //Wait until the process is killed
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Exception thrown in stoping gui scripting server :", ex);
            }
        }


        /// <summary>
        /// Builds -Guid"identifier" -Mode"Record" or -Mode"Run". Double quotes are removed from the
        /// identifier so it can't close the quoting early, and null becomes empty; ab"c in run mode
        /// gives -Guid"abc" -Mode"Run".
        /// </summary>
        private static string GetCommandLineParamsForServerProcess(string identifier, bool isRecordingMode)
        {
            string s = @"-Guid""" + (identifier ?? string.Empty).Replace("\"", string.Empty) + @"""";
            return s + @" -Mode""" + (isRecordingMode ? @"Record" : @"Run") + @"""";
        }

       
    }
}

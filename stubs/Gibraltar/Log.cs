// Stand-in for Gibraltar/Loupe Agent: not that product; only the members this code base calls.
// No usage service is reachable from here: the session and its entries stay in memory and
// SendSessions sends nothing.
using System;
using System.Collections.Generic;

namespace Gibraltar.Agent
{
    [Flags]
    public enum SessionCriteria
    {
        NewSessions = 1,
        AllSessions = 2
    }

    public class ServerConfiguration
    {
        /// <summary>No usage service is configured here; there is nothing to check.</summary>
        public void Validate()
        {
        }
    }

    public class AgentConfiguration
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
        public ServerConfiguration Server { get; } = new ServerConfiguration();
    }

    public class LogInitializingEventArgs : EventArgs
    {
        public LogInitializingEventArgs(AgentConfiguration configuration)
        {
            Configuration = configuration;
        }

        public AgentConfiguration Configuration { get; }
    }

    public class SessionSummary
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class LogMessage
    {
        public string Category { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
    }

    public static class Log
    {
        private static readonly object sync = new object();

        public static event EventHandler<LogInitializingEventArgs> Initializing;

        public static bool SendSessionsOnExit { get; set; }

        public static SessionSummary SessionSummary { get; private set; } = new SessionSummary();

        /// <summary>Entries of the open session, kept until EndSession.</summary>
        public static List<LogMessage> Messages { get; } = new List<LogMessage>();

        public static void StartSession()
        {
            var configuration = new AgentConfiguration();
            Initializing?.Invoke(null, new LogInitializingEventArgs(configuration));
            lock (sync)
            {
                SessionSummary = new SessionSummary();
                foreach (var property in configuration.Properties)
                {
                    SessionSummary.Properties[property.Key] = property.Value;
                }
                Messages.Clear();
            }
        }

        public static void Information(string category, string caption, string description)
        {
            lock (sync)
            {
                Messages.Add(new LogMessage { Category = category, Caption = caption, Description = description });
            }
        }

        /// <summary>No usage service here: nothing is sent.</summary>
        public static void SendSessions(SessionCriteria criteria)
        {
        }

        public static void EndSession()
        {
            lock (sync)
            {
                Messages.Clear();
            }
        }
    }
}

/*
 * Opens and closes MSMQ-backed WCF hosts that receive queue messages, and administers local
 * private queues. CreateSubscription goes through PrepareServiceBus, which gets the endpoint from
 * configuration unless one is supplied, picks one host per node name or the host inside the
 * endpoint, and calls OpenHost. OpenHost starts a UnityServiceHost running FinxQueueReciever and
 * records it in a concurrent table keyed by message type and host name. IsServiceOpen reads that
 * table and RemoveSubscription closes and removes entries. SetPermission, GetQueuesDetail and
 * UpdateQueueJournaling work on queues under .\private$ and report failures through their return
 * values instead of throwing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Messaging;
using System.ServiceModel;
using System.Threading.Tasks;
using Unity;
using Unity.Wcf;
using MelriTro.DAL;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MessageType = MelriTro.QMS.QueueContracts.MessageType;

namespace MelriTro.QMS
{
    internal static class UtilityFunctions
    {
        /// <summary>
        /// Blocks on the asynchronous repository query for the row whose ConfigKey is the enum name
        /// and whose Category is "Queue"; for MessageType.Worker the key is "Worker". Returns an
        /// empty string when no row matches, and a query failure surfaces from Result wrapped in an
        /// AggregateException.
        /// </summary>
        public static string GetEndpoint(ISystemConfigurationRepository systemConfigurationRepository, MessageType messageType)
        {
            string endpoint = "";

            try
            {
                var task = Task.Run(async () =>
                {
                    return await systemConfigurationRepository.GetSingle(x => x.ConfigKey == messageType.ToString() && x.Category == "Queue");
                });
                var requestData = task;
                if (requestData.Result != null)
                {
                    endpoint = requestData.Result.ConfigValue;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return endpoint;
        }
    }
    public class FinxServiceBus : IFinxServiceBus
    {
        private readonly ILogger<FinxServiceBus> Logger;
        private readonly IUnityContainer container = null;
        private readonly ISystemConfigurationRepository systemConfigurationRepository;
        /// <summary>
        /// Tuple keys compare by value, so a newly built (type, host) tuple finds an entry stored
        /// earlier with the same values.
        /// </summary>
        private ConcurrentDictionary<Tuple<MessageType, string>, UnityServiceHost> lstServiceHost;
        public delegate Task ServiceEventReceiver(QueueMessage message);
        public FinxServiceBus(IUnityContainer container, ILogger<FinxServiceBus> logger, ISystemConfigurationRepository systemConfigurationRepository)
        {
            Logger = logger;
            this.systemConfigurationRepository = systemConfigurationRepository;
            lstServiceHost = new ConcurrentDictionary<Tuple<MessageType, string>, UnityServiceHost>();
            this.container = container;
        }

        /// <summary>
        /// An empty host defaults to the machine name, matching how PrepareServiceBus stores hosts
        /// for localhost endpoints. Returns true only when an entry exists and its host is in the
        /// Opened state; closed or faulted hosts give false.
        /// </summary>
        public bool IsServiceOpen(MessageType messageType, string endPointHost = "")
        {
            if (string.IsNullOrEmpty(endPointHost)) endPointHost = Environment.MachineName;

            Tuple<MessageType, string> key = new Tuple<MessageType, string>(messageType, endPointHost);
            if (lstServiceHost.ContainsKey(key))
            {
                if (lstServiceHost[key].State == CommunicationState.Opened)
                {
                    return true;
                }
            }
            Logger.LogDebug("Host_Not_Open", "Host is not open");
            return false;
        }

        public void CreateSubscription(MessageType handlerName)
        {
            Logger.LogDebug("Creating subscription for : " + handlerName.ToString());
            PrepareServiceBus(handlerName, null, null);
        }

        /// <summary>
        /// Null or empty NodeNames behaves like the single-argument overload; a null or empty
        /// endpoint is looked up from configuration.
        /// </summary>
        public void CreateSubscription(MessageType handlerName, List<string> NodeNames, string endpoint = null)
        {
            Logger.LogDebug("Creating subscription for : " + handlerName.ToString());
            PrepareServiceBus(handlerName, NodeNames, endpoint);
        }

        /// <summary>
        /// Queue names are mapped to a message type first; listed hosts with no entry for that type
        /// are skipped.
        /// </summary>
        public void RemoveSubscription(string queueName, List<string> hostlist)
        {
            Logger.LogDebug("Removing subscription for : " + queueName);
            MessageType MessageTypeHandler = GetMessageTypeHandler(queueName);
            foreach (var host in hostlist)
            {
                if (lstServiceHost.ContainsKey(new Tuple<MessageType, string>(MessageTypeHandler, host)))
                    CloseHost(MessageTypeHandler, host);
            }
        }
        /// <summary>
        /// Case-insensitive match on nine names; any other name, such as "Audit", falls back to
        /// AutoRunFile.
        /// </summary>
        private MessageType GetMessageTypeHandler(string queue)
        {
            switch (queue.ToLowerInvariant())
            {
                case "autorunfile":
                    return MessageType.AutoRunFile;
                case "infra":
                    return MessageType.Infra;
                case "worker":
                    return MessageType.Worker;
                case "wsworkflow":
                    return MessageType.WSWorkFlow;
                case "notification": return MessageType.Notification;
                case "queuejournaling": return MessageType.QueueJournaling;
                case "submitfile":
                    return MessageType.SubmitFile;
                case "submitresponse":
                    return MessageType.SubmitResponse;
                case "addschedulecommand":
                    return MessageType.AddScheduleCommand;
            }
            return MessageType.AutoRunFile;
        }

        private void PrepareServiceBus(MessageType messageType, List<string> nodeNames = null, string endpoint = null)
        {
            try
            {
                if (string.IsNullOrEmpty(endpoint))
                {
                    endpoint = MelriTro.QMS.UtilityFunctions.GetEndpoint(systemConfigurationRepository, messageType);
                }

                Logger.LogDebug("Endpoint for subscription : " + messageType.ToString() + "is : " + endpoint);
                Logger.LogDebug("Opening Host");

                if (nodeNames != null && nodeNames.Count > 0)
                {
                    string hostNameInEndpoint = string.Empty;
                    foreach (string name in nodeNames)
                    {
                        Logger.LogError("Node name: " + name);
                        if (endpoint.Contains("localhost"))
                        {
                            hostNameInEndpoint = endpoint.Replace("localhost", name);
                            OpenHost(messageType, name, hostNameInEndpoint);
                        }
                        else
                        {
                            Logger.LogError("localhost queue name not found");
                        }

                    }
                }
                else
                {
                    //if want auto detack host of queue then use below lines.
                    string host = endpoint.Substring(endpoint.IndexOf("net.msmq://") + "net.msmq://".Length);
                    host = host.Substring(0, host.IndexOf("/"));

                    // Storing localhost under the machine name lets IsServiceOpen and the receiver
                    // find the host with their default host name.
                    if (host.ToLowerInvariant().Equals("localhost")) host = Environment.MachineName;
                    OpenHost(messageType, host, endpoint);
                }

            }
            catch (FinxException Fex)
            {
                Logger.LogError("Opening Host unsuccessful of Type " + messageType.ToString() + ". Error Message : " + Fex);
                throw;
            }
            catch (Exception Ex)
            {
                Logger.LogError(Ex, nameof(PrepareServiceBus));
                Logger.LogDebug("Opening Host unsuccessful. Error Message : " + Ex.Message);
                Logger.LogError("Error_In_Opening_Host. messageType :" + messageType.ToString());
                throw;
            }
            Logger.LogDebug("Opening Host successful for MessageType :" + messageType.ToString());
        }
        /// <summary>
        /// Failures are logged as errors and swallowed, so callers and PrepareServiceBus still
        /// report success.
        /// </summary>
        private void OpenHost(MessageType messageType, string host, string endpoint)
        {
            // Unsecured binding, matching the one FinxQueueSender uses to send.
            NetMsmqBinding messageQueueBinding = new NetMsmqBinding(NetMsmqSecurityMode.None);
            Logger.LogDebug("Endpoint for subscription : " + messageType.ToString() + "is : " + endpoint);
            Logger.LogDebug("Opening Host");
            try
            {
                // A second subscription for the same type and host leaves the existing host in
                // place.
                if (!lstServiceHost.ContainsKey(new Tuple<MessageType, string>(messageType, host)))
                {
                    // UnityServiceHost builds FinxQueueReciever instances through the container,
                    // so its injection constructor gets the container and logger.
                    UnityServiceHost serviceHost = new UnityServiceHost(container, typeof(FinxQueueReciever), new Uri("net.msmq://localhost/"));
                    serviceHost.AddServiceEndpoint(typeof(IQueueService), messageQueueBinding, endpoint);
                    serviceHost.Open();
                    Logger.LogDebug("Service host opened.");
                    // The entry is added only after Open succeeds, so a failed open leaves no
                    // entry and a later CreateSubscription tries again.
                    lstServiceHost.TryAdd(new Tuple<MessageType, string>(messageType, host), serviceHost);
                }
                else Logger.LogDebug("Service host already opened.");
            }
            catch (Exception Ex)
            {
                Logger.LogError("Error while open host on " + endpoint + " for message type " + messageType.ToString() + " : " + Ex.StackTrace);
            }
        }

        private void CloseHost(MessageType messageType, string host)
        {
            try
            {
                // The entry is removed before Close, so it is gone even if Close throws; a missing
                // key leaves serviceHost null, and the resulting exception is caught and logged.
                lstServiceHost.TryRemove(new Tuple<MessageType, string>(messageType, host), out UnityServiceHost serviceHost);
                serviceHost.Close();
            }
            catch (Exception Ex)
            {
                Logger.LogDebug("Error in close host of message type :" + messageType.ToString() + " on machine :" + Environment.MachineName + " : " + Ex.StackTrace);
            }
        }

        /// <summary>
        /// The argument is used as a bare queue name: "worker" becomes .\private$\worker. Grants
        /// delete, peek and write rights and returns false after logging any failure.
        /// </summary>
        public bool SetPermission(string queueName, string username)
        {
            string queuePath = ".\\private$\\" + queueName;
            try
            {
                MessageQueue messageQueue = new MessageQueue(queuePath);
                messageQueue.SetPermissions(username, MessageQueueAccessRights.DeleteMessage | MessageQueueAccessRights.PeekMessage | MessageQueueAccessRights.WriteMessage);
                return true;
            }
            catch (Exception Ex)
            {
                Logger.LogDebug("Error in setting permission to user :" + username + " on queue :" + queuePath + " : " + Ex.StackTrace);
            }
            return false;
        }

        public List<QueueInformation> GetQueuesDetail(List<string> QueueEndpoints)
        {
            List<QueueInformation> queueDetails = new List<QueueInformation>();
            string ExceptionMessage = string.Empty;
            string privateQueuePath = ".\\private$\\";

            foreach (string endpoint in QueueEndpoints)
            {
                try
                {
                    string queueName = endpoint.Substring(endpoint.LastIndexOf("/") + 1);
                    MessageQueue messageQueue = new MessageQueue(privateQueuePath + queueName);
                    if (MessageQueue.Exists(privateQueuePath + queueName))
                    {
                        QueueInformation info = new QueueInformation
                        {
                            QueueName = queueName,
                            AccessMode = messageQueue.AccessMode.ToString(),
                            Authenticate = messageQueue.Authenticate,
                            CanRead = messageQueue.CanRead,
                            CanWrite = messageQueue.CanWrite,
                            UseJournalQueue = messageQueue.UseJournalQueue,
                            Transactional = messageQueue.Transactional
                        };
                        queueDetails.Add(info);
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage = ExceptionMessage + "\n" + Ex.Message;
                    Logger.LogError("Error in getting queue details permission to user :", Ex.Message);
                }
            }

            return queueDetails;
        }

        /// <summary>
        /// Sets journaling on the local private queue of that name; returns false after logging any
        /// failure and true otherwise.
        /// </summary>
        public bool UpdateQueueJournaling(string QueueName, bool UseJournalQueue)
        {
            string queuePath = ".\\private$\\" + QueueName;
            try
            {
                MessageQueue messageQueue = new MessageQueue(queuePath);
                messageQueue.UseJournalQueue = UseJournalQueue;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.StackTrace);
                Logger.LogError("Error while updating Journaling on queue");
                return false;
            }
            return true;
        }
    }

}

/*
 * Runs an endless background loop that pushes status to every client connected to the SignalR
 * status hub. Each pass reads the task status once. Then, for each connection, it builds that
 * user's server status plus the notification mentions from the time window since the previous
 * pass, and sends the result through the hub context. Connections is the shared state: StatusHub
 * adds and removes entries while this loop enumerates them.
 */
using IO = System.IO;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Pims;
using Pims.Dal;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Claims;
using System.Threading;
using Pims.Web;
using Renraro.Model;
using Renraro.Data;

namespace Renraro.ClientAPI.Hubs.Status
{
    public class StatusThread
    {
        /// <summary>
        /// The dictionary is keyed by connection id, so a user with several connections gets a
        /// separate push on each one.
        /// </summary>
        public static ConcurrentDictionary<string, string> Connections = new ConcurrentDictionary<string, string>(); // ConnectionID, Username

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() },
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
            Formatting = Formatting.Indented
        };

        public static void Start(int sleep = 2500)
        {
            // Each call to Start queues another loop that never returns, and that loop holds a
            // thread-pool thread for the life of the process.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Get context for top class
                var statusHubConnection = GlobalHost.ConnectionManager.GetHubContext<StatusHub>();

                var lastStatusDateTime = DateTimeOffset.UtcNow;
                while (true)
                {
                    // Calculate +1, to avoid duplicate polling of the same record in time.
                    var utcNowStatusDateTime = DateTimeOffset.UtcNow;                 

                    try
                    {
                        var tasksStatus = getTasksStatus();

                        foreach (var user in Connections)
                        {
                            var status = getStatus(user.Value, lastStatusDateTime, utcNowStatusDateTime);
                            status.TasksStatus = tasksStatus;

                            // Manually serialize, so that each client only gets the data it should see
                            var serializedStatus = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(status, Formatting.Indented, JsonSettings));

                            // Call client side function:
                            statusHubConnection.Clients.Client(user.Key).Status(serializedStatus);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps the loop alive, but one failing user skips the rest
                        // of that pass. The window still advances afterwards, so mentions in the
                        // skipped window are not sent again.
                        Trace.TraceError("SignalR error thrown in Streaming broadcast: {0}", ex);
                    }

                    // For example, a window that ends at 10:00:00.0000000 makes the next window
                    // start at 10:00:00.0000001, so no two windows share an instant.
                    lastStatusDateTime = utcNowStatusDateTime.AddTicks(1);
                    Thread.Sleep(sleep);
                }
            });
        }

        private static ApplicationServerStatus getStatus(string username, DateTimeOffset lastStatusDate, DateTimeOffset utcNowStatusDate)
        {
            // Get Status
            var ps = new Data.RenraroConnectionStringSettings();
            // Each call opens its own JobGlobalSettings and disposes it on return, so nothing is
            // kept between passes or between users.
            using (var settings = new JobGlobalSettings(ps))
            {
                var jobsDb = new Jobs(ps);
                var serverStatus = JobsHelper.JobsDALClientHelper.GetStatus(settings, jobsDb, username);
                var mentions = new NotificationMentionsDb(ps).GetItemMentionStatusForUser(username, lastStatusDate, utcNowStatusDate);
                serverStatus.NotificationMentionStatus = mentions;

                return serverStatus;
            }
        }

        private static List<Scheduling.TaskRunningStatus> getTasksStatus()
        {
            // Get Status
            var ps = new Data.RenraroConnectionStringSettings();
            using (var settings = new JobGlobalSettings(ps))
            {
                var tasks = new Tasks(ps);

                return tasks.GetTasksStatus();
            }
        }
    }
}

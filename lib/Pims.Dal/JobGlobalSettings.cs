using Renraro.Data;
using Renraro.Scheduling;
using System;
using System.Collections.Generic;

namespace Pims.Dal
{
    /// <summary>
    /// The settings of the jobs status (stored as the settings JobGlobalSettings, else their defaults)
    /// </summary>
    public class JobGlobalSettings : Db
    {
        public JobGlobalSettings(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
            var stored = Scalar("select Value from Settings where Name = @p0", nameof(JobGlobalSettings)) as string;
            StatusJobCount = stored == null ? 10 : (int)Newtonsoft.Json.Linq.JObject.Parse(stored)["StatusJobCount"];
        }

        /// <summary>How many of a user's latest jobs the status shows</summary>
        public int StatusJobCount { get; }
    }

    /// <summary>
    /// The scheduled tasks
    /// </summary>
    public class Tasks : Db
    {
        public Tasks(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        public List<TaskRunningStatus> GetTasksStatus() => Query("select * from ScheduledTasks order by Name", r => new TaskRunningStatus
        {
            TaskId = Convert.ToInt32(r["Id"]),
            Name = (string)r["Name"],
            IsRunning = Convert.ToBoolean(r["IsRunning"]),
            LastRun = r["LastRun"] as DateTime?,
        });
    }
}

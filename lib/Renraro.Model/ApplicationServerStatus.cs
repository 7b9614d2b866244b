using Renraro.Scheduling;
using System;
using System.Collections.Generic;

namespace Renraro.Model
{
    /// <summary>
    /// What a user sees of the application server: the user's latest jobs, the scheduled tasks and the user's new mentions
    /// </summary>
    public class ApplicationServerStatus
    {
        public List<JobStatus> Jobs { get; set; }

        public List<TaskRunningStatus> TasksStatus { get; set; }

        public NotificationMentionStatus NotificationMentionStatus { get; set; }
    }

    /// <summary>
    /// A job with the last operation asked of it
    /// </summary>
    public class JobStatus
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Operation { get; set; }

        public DateTime Created { get; set; }
    }

    public class NotificationMentionStatus
    {
        public int Count { get; set; }

        public List<NotificationMention> Mentions { get; set; }
    }
}

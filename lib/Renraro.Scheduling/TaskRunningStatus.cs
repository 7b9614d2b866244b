using System;

namespace Renraro.Scheduling
{
    /// <summary>
    /// Whether a scheduled task runs, and when it last ran
    /// </summary>
    public class TaskRunningStatus
    {
        public int TaskId { get; set; }

        public string Name { get; set; }

        public bool IsRunning { get; set; }

        public DateTime? LastRun { get; set; }
    }
}

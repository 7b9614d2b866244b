using Renraro.Jobs;
using Renraro.Model;

namespace Pims.Dal.JobsHelper
{
    public static class JobsDALClientHelper
    {
        /// <summary>
        /// Persists the job with an operation that asks the application server to start it
        /// </summary>
        public static void CreateAndPersistJobAndJobOperation(Job job, Jobs jobs, JobOperations jobOperations, string userId, ISesInfo sesInfo)
        {
            var jobId = jobs.Insert(job, userId);
            jobOperations.Insert(jobId, "Start", userId);
        }

        /// <summary>
        /// The status of the user's latest jobs
        /// </summary>
        public static ApplicationServerStatus GetStatus(JobGlobalSettings settings, Jobs jobs, string username) =>
            new ApplicationServerStatus { Jobs = jobs.GetLatestJobsOfUser(username, settings.StatusJobCount) };
    }
}

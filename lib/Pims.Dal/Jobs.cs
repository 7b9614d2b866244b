using Renraro.Data;
using Renraro.Jobs;
using System;

namespace Pims.Dal
{
    /// <summary>
    /// The jobs that the application server runs
    /// </summary>
    public class Jobs : Db
    {
        public Jobs(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        public int Insert(Job job, string userId) =>
            Insert("insert into Jobs (Name, Parameters, CreatedBy, Created) values (@p0, @p1, @p2, @p3)", job.Name, job.Parameters, userId, DateTime.UtcNow);
    }

    /// <summary>
    /// The operations of the jobs: what the application server is asked to do with a job, and when
    /// </summary>
    public class JobOperations : Db
    {
        public JobOperations(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        public int Insert(int jobId, string operation, string userId) =>
            Insert("insert into JobOperations (JobID, Operation, UserId, Created) values (@p0, @p1, @p2, @p3)", jobId, operation, userId, DateTime.UtcNow);
    }
}

/*
 * Stores jobs and the operations requested on them. A job row records its name, parameters,
 * creator and UTC creation time. Each operation is a separate JobOperations row that points at its
 * job, and the status query takes each job's latest operation.
 */
using Renraro.Data;
using Renraro.Jobs;
using Renraro.Model;
using System;
using System.Collections.Generic;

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

        /// <summary>
        /// Returns the int from Insert, which JobsDALClientHelper passes on as the job id to
        /// JobOperations.Insert.
        /// </summary>
        public int Insert(Job job, string userId) =>
            Insert("insert into Jobs (Name, Parameters, CreatedBy, Created) values (@p0, @p1, @p2, @p3)", job.Name, job.Parameters, userId, DateTime.UtcNow);

        /// <summary>
        /// The latest operation is the one with the highest ID for the job; a job with no
        /// operations gets a null Operation. Jobs come newest first, at most count of them.
        /// </summary>
        public List<JobStatus> GetLatestJobsOfUser(string userId, int count) =>
            Query("select Jobs.*, (select Operation from JobOperations where JobID = Jobs.ID order by ID desc limit 1) as Operation from Jobs where CreatedBy = @p0 order by ID desc limit @p1",
                r => new JobStatus { Id = Convert.ToInt32(r["ID"]), Name = (string)r["Name"], Operation = r["Operation"] as string, Created = (DateTime)r["Created"] }, userId, count);
    }

    /// <summary>
    /// The operations of the jobs: what the application server is asked to do with a job, and when
    /// </summary>
    public class JobOperations : Db
    {
        public JobOperations(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }

        /// <summary>
        /// Each call adds a new row, so a job keeps its whole history of operations, all stamped in
        /// UTC.
        /// </summary>
        public int Insert(int jobId, string operation, string userId) =>
            Insert("insert into JobOperations (JobID, Operation, UserId, Created) values (@p0, @p1, @p2, @p3)", jobId, operation, userId, DateTime.UtcNow);
    }
}

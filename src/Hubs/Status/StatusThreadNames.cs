// StatusThread's names Jobs and JobsHelper resolve to the namespaces Renraro.Jobs and Pims.Dal.JobsHelper before its usings; these stand for them here
namespace Renraro.ClientAPI.Hubs.Status
{
    public class Jobs : Pims.Dal.Jobs
    {
        public Jobs(Data.IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }
    }

    public static class JobsHelper
    {
        public static class JobsDALClientHelper
        {
            public static Model.ApplicationServerStatus GetStatus(Pims.Dal.JobGlobalSettings settings, Pims.Dal.Jobs jobs, string username) =>
                Pims.Dal.JobsHelper.JobsDALClientHelper.GetStatus(settings, jobs, username);
        }
    }
}

using Renraro.Data;

namespace Pims.Dal
{
    /// <summary>
    /// The organizations (suppliers and other partners) that work in the PIM
    /// </summary>
    public class OrganizationsDb : Db
    {
        public OrganizationsDb(IRenraroConnectionStringSettings connectionStringSettings) : base(connectionStringSettings)
        {
        }
    }
}

namespace Renraro.Model.AuditLog
{
    /// <summary>
    /// Where an audited change was made
    /// </summary>
    public enum AuditSource
    {
        ClientApi,
    }
}

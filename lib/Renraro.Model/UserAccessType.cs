namespace Renraro.Model
{
    /// <summary>
    /// How a session's user reached the PIM
    /// </summary>
    public enum UserAccessType
    {
        Logged,
        ClientApi,
    }
}

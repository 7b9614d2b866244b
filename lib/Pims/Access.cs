namespace Pims
{
    /// <summary>
    /// How far a user may use a role
    /// </summary>
    public enum Access
    {
        None,
        Read,
        Write,
        Full,
    }
}

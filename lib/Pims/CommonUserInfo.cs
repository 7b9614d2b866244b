namespace Pims
{
    /// <summary>
    /// Who the session's user is
    /// </summary>
    public class CommonUserInfo
    {
        public CommonUserInfo(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; }
    }
}

namespace Pims.Web.APIServices
{
    /// <summary>
    /// The error answer of the API in the form of RFC 7807, as the services name it
    /// </summary>
    public class ProblemDetails : Renraro.ProblemDetails
    {
    }
}

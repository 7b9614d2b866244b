namespace Renraro.Web.Handlers
{
    /// <summary>
    /// The error answer of the API as the ExceptionFilter writes it (named so in the API description)
    /// </summary>
    public class ApiException : ProblemDetails
    {
    }
}

namespace Renraro
{
    /// <summary>
    /// An error answer in the form of RFC 7807
    /// </summary>
    public class ProblemDetails
    {
        /// <summary>
        /// The HTTP status code, such as 404; it may be null.
        /// </summary>
        public int? Status { get; set; }

        public string Title { get; set; }

        public string Detail { get; set; }
    }
}

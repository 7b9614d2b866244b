using Renraro.Lib.Exceptions.Pims;

namespace Renraro.Lib.Exceptions
{
    /// <summary>
    /// The licence does not allow the content store operation (answered with 403)
    /// </summary>
    public class ContentStoreLicenseException : PimsLicenseException
    {
        public ContentStoreLicenseException(string message) : base(message)
        {
        }
    }
}

using System;

namespace Renraro.Lib.Exceptions.Pims
{
    /// <summary>
    /// The PIMS licence is missing or cannot be verified (answered with 403)
    /// </summary>
    public class PimsLicenseException : Exception
    {
        public PimsLicenseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

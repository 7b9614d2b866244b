using System;

namespace Renraro.Lib.Exceptions
{
    /// <summary>
    /// A requested object does not exist (answered with 404)
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}

using System;

namespace Renraro.ContentStore
{
    /// <summary>
    /// An error answer of the content store service, with its parsed body
    /// </summary>
    public class ApiException<TResult> : Exception
    {
        public ApiException(string message, TResult result) : base(message)
        {
            Result = result;
        }

        public TResult Result { get; }
    }
}

using System;

namespace Get.Component.ExternalOperations.Exeptions
{
    /// <summary>
    /// A failed external operation: the error code sent back to the caller and the cause.
    /// </summary>
    public class ExternalOperationException : Exception
    {
        public ExternalOperationException(short code, Exception innerException)
            : base(innerException?.Message, innerException)
        {
            Code = code;
        }

        public short Code { get; }
    }
}

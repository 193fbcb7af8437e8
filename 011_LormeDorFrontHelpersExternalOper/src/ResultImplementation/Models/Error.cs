namespace LormeDor.Front.Helpers.ExternalOperations.ResultImplementation.Models
{
    /// <summary>
    /// The error a failed external-operation response carries.
    /// </summary>
    public class Error
    {
        public Error(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; set; }
        public string Message { get; set; }
    }
}

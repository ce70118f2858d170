namespace VELTARIX.OPEN.Contracts.Exceptions
{
    /// <summary>
    /// An error that a service call reports to its caller.
    /// </summary>
    public class ServiceExceptionDto
    {
        public ServiceExceptionDto(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}

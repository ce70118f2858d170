/*
 * Pairs a service call's result with the errors and validation messages it gathered. The
 * constructor starts both lists empty, so callers can add to them or iterate them without null
 * checks, while ServiceResult stays at its default until it is set.
 */
using System.Collections.Generic;
using VELTARIX.OPEN.Contracts.Exceptions;

namespace VELTARIX.OPEN.Contracts.Datacontracts.CallResults
{
    /// <summary>
    /// The result of a service call with the errors it met.
    /// </summary>
    public class CallResultDto<T>
    {
        public CallResultDto()
        {
            ServiceExceptions = new List<ServiceExceptionDto>();
            ValidationResults = new List<string>();
        }

        public T ServiceResult { get; set; }

        public List<ServiceExceptionDto> ServiceExceptions { get; set; }

        public List<string> ValidationResults { get; set; }

        public void AddException(ServiceExceptionDto serviceException)
        {
            ServiceExceptions.Add(serviceException);
        }

        /// <summary>
        /// Appends in the given order and keeps duplicates; a null sequence makes AddRange throw
        /// ArgumentNullException.
        /// </summary>
        public void AddExceptions(IEnumerable<ServiceExceptionDto> serviceExceptions)
        {
            ServiceExceptions.AddRange(serviceExceptions);
        }

        public void AddValidationResults(IEnumerable<string> validationResults)
        {
            ValidationResults.AddRange(validationResults);
        }
    }
}

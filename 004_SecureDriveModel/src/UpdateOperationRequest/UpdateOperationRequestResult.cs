/*
 * Holds one proof string as a plain result with no behavior.
 */
namespace SecureDrive.Model.UpdateOperationRequest
{
    public class UpdateOperationRequestResult
    {
        public string proof { get; set; }
    }
}

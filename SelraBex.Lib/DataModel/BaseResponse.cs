/*
 * Holds the outcome of a call; when Success is false, ErrorDescription gives the reason.
 */
namespace SelraBex.Lib.DataModel
{
    public class BaseResponse
    {
        public bool Success { get; set; }
        public string ErrorDescription { get; set; }
    }
}

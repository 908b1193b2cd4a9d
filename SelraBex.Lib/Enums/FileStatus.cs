/*
 * Row status: RequestBulkCustomerInfo sets Sent and RespondBulkCustomerRequest sets Completed.
 */
namespace SelraBex.Lib.Enums
{
    public enum FileStatus
    {
        None,
        Waiting,
        Sent,
        Completed
    }
}

/*
 * Stored as an int for each customer; None disables the status filter.
 */
namespace SelraBex.Lib.Enums
{
    public enum PolicyStatus
    {
        None,
        Active,
        Cancelled,
        NotFound
    }
}

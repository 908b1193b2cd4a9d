/*
 * Stored on each row; None, with value 0, means no filter in queries.
 */
namespace SelraBex.Lib.Enums
{
    public enum ContType
    {
        None,
        Employee,
        Employer
    }
}

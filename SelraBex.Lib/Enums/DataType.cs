/*
 * Stored on each row; None, with value 0, turns off the DataType filter.
 */
namespace SelraBex.Lib.Enums
{
    public enum DataType
    {
        None,
        Enrollment,
        Collection
    }
}

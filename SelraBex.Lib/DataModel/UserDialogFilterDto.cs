/*
 * Holds customer filter values; the nullable numbers can be left unset.
 */
namespace SelraBex.Lib.DataModel
{
    public class UserDialogFilterDto
    {
        public string NameSurname { get; set; }
        public string IdentityNumber { get; set; }
        public int? FundChoice { get; set; }
        public int? PolicyStatus { get; set; }
    }
}

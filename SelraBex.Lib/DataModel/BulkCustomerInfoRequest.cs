using System.Collections.Generic;

namespace SelraBex.Lib.DataModel
{
    /// <summary>
    /// The JSON of one stored file, as it is saved and sent to the BES web service.
    /// </summary>
    public class BulkCustomerInfoRequest
    {
        public RequestCompanyInfo RequestCompanyInfo { get; set; }
    }

    public class RequestCompanyInfo
    {
        public string CollectionFileNumber { get; set; }
        public List<CustomerInfo> CustomerInfo { get; set; }
    }

    public class CustomerInfo
    {
        public string IdentityNumber { get; set; }
        public string NameSurname { get; set; }
        public int FundChoice { get; set; }
        public int PolicyStatus { get; set; }
    }
}

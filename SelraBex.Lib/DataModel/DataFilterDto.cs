/*
 * Collects the filters that GetAllBesData applies. A value of zero or None and an empty string
 * each switch their filter off.
 */
using SelraBex.Lib.Enums;

namespace SelraBex.Lib.DataModel
{
    public class DataFilterDto
    {
        /// <summary>
        /// Rows are always selected by Vkn, so a null Vkn, bound as NULL, matches no row.
        /// </summary>
        public string Vkn { get; set; }
        public string FileName { get; set; }
        public string Firm { get; set; }
        public string IdentityNumber { get; set; }
        public string NameSurname { get; set; }
        public string CollectionFileNumber { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public DataType DataType { get; set; }
        public ContType ContType { get; set; }
        public FileStatus FileStatus { get; set; }
        public PolicyStatus PolicyStatus { get; set; }

        /// <summary>
        /// These filters look into each file's customer list, so the whole JSON has to be read.
        /// </summary>
        public bool HasDetailFilter => !string.IsNullOrEmpty(IdentityNumber) || !string.IsNullOrEmpty(NameSurname)
                                       || PolicyStatus != PolicyStatus.None;
    }
}

/*
 * Holds one row of a file list: its database id, file name and optional operation date.
 */
using System;

namespace SelraBex.Lib.DataModel
{
    public class CompanyInfoDto
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public DateTime? OperationDate { get; set; }
    }
}

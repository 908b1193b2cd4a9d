/*
 * Gives each test a new SQLite file in the temp directory and points the static BesParams at it.
 * The constructor runs Schema.sql and then inserts three BesData rows whose JsonData is a
 * serialized BulkCustomerInfoRequest. Scalar is used both for setup and for test assertions and
 * opens a new connection on every call. Dispose clears the connection pools before deleting the
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using SelraBex.Lib.Core;
using SelraBex.Lib.DataModel;
using Xunit;

// The tests share BesParams, which is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelraBex.Tests
{
    /// <summary>
    /// A temporary database made from Schema.sql, which BesParams points at: two files of the
    /// company "1111111111" and one of another company.
    /// </summary>
    internal sealed class TestDatabase : IDisposable
    {
        /// <summary>
        /// Rows 1 and 2 belong to this company and row 3 to another; BesParams.Vkn is set to it.
        /// </summary>
        public const string Vkn = "1111111111";

        /// <summary>
        /// A new GUID in "N" form (32 hex digits, no hyphens) gives each instance its own file, so
        /// tests never see each other's rows.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), $"selrabex-{Guid.NewGuid():N}.db");

        public TestDatabase()
        {
            // SQLite creates the file on the first open.
            BesParams.ConnectionString = $"Data Source={_path}";
            BesParams.Vkn = Vkn;
            // Reset because BesParams is static and a previous test may have left HasErrors set.
            BesParams.HasErrors = false;
            // The whole schema script runs through Scalar, and its result is discarded.
            Scalar(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
            // Row 1 has two customers, both with PolicyStatus 0, DataType 1 and FileStatus 1.
            Insert(1, Vkn, "Selra Tekstil", "ocak_giris", 1, 1, 1, "T-100", "10000000146 Ayşe Yılmaz 0", "99999999990 Mehmet Demir 0");
            Insert(2, Vkn, "Bex Gıda", "subat_tahsilat", 2, 2, 2, "T-200", "20000000282 Ali Kaya 1");
            Insert(3, "2222222222", "Başka Firma", "mart_giris", 3, 1, 1, "T-300", "30000000318 Zeynep Ak 0");
        }

        /// <summary>
        /// A BLOB column comes back as byte[], hence the cast.
        /// </summary>
        public byte[] StoredJson(int id) => (byte[])Scalar($"SELECT JsonData FROM BesData WHERE Id = {id}");

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows.
        /// </summary>
        public object Scalar(string sql)
        {
            using (var connection = new SqliteConnection(BesParams.ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Each customer is "IdentityNumber Name Surname PolicyStatus"; ContType is the same number
        /// as DataType.
        /// </summary>
        private void Insert(int id, string vkn, string firm, string fileName, int month, int dataType, int fileStatus,
            string collectionFileNumber, params string[] customers)
        {
            // Each entry must split into exactly four parts: "10000000146 Ayşe Yılmaz 0" gives
            // IdentityNumber 10000000146, NameSurname "Ayşe Yılmaz" and PolicyStatus 0, while a
            // name with more words would shift the fields.
            var request = new BulkCustomerInfoRequest
            {
                RequestCompanyInfo = new RequestCompanyInfo
                {
                    CollectionFileNumber = collectionFileNumber,
                    CustomerInfo = customers.Select(c => c.Split(' ')).Select(c => new CustomerInfo
                    {
                        IdentityNumber = c[0], NameSurname = $"{c[1]} {c[2]}", PolicyStatus = int.Parse(c[3])
                    }).ToList()
                }
            };
            using (var connection = new SqliteConnection(BesParams.ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Year is fixed at 2026, which the period queries in the tests depend on.
                command.CommandText = "INSERT INTO BesData (Id, Vkn, Firm, FileName, Year, Month, DataType, ContType, FileStatus, JsonData)" +
                                      " VALUES (@id, @vkn, @firm, @fileName, 2026, @month, @dataType, @dataType, @fileStatus, @jsonData)";
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@vkn", vkn);
                command.Parameters.AddWithValue("@firm", firm);
                command.Parameters.AddWithValue("@fileName", fileName);
                command.Parameters.AddWithValue("@month", month);
                command.Parameters.AddWithValue("@dataType", dataType);
                command.Parameters.AddWithValue("@fileStatus", fileStatus);
                // Serialized with Newtonsoft's default settings and stored as UTF-8 bytes.
                command.Parameters.AddWithValue("@jsonData", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request)));
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Pooled connections can keep the file open, and then File.Delete can fail.
            SqliteConnection.ClearAllPools();
            File.Delete(_path);
        }
    }
}

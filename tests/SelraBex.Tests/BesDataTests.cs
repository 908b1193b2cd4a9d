/*
 * Tests BesManager's database reads and deletion, and the database check, against a TestDatabase
 * that each test opens in a using block. Every expected id and period below depends on the rows
 * that TestDatabase holds.
 */
using System.IO;
using System.Linq;
using SelraBex.Lib.Core;
using SelraBex.Lib.DataModel;
using SelraBex.Lib.Enums;
using Xunit;

namespace SelraBex.Tests
{
    public class BesDataTests
    {
        /// <summary>
        /// Chooses the full JSON settings only when a detail filter needs the customer lists, as
        /// GetAllBesData requires, and returns the ids in Id order.
        /// </summary>
        private static int[] Ids(DataFilterDto filter)
        {
            var settings = filter.HasDetailFilter ? BesParams.DefaultJsonSerializerSettings : BesParams.TahsilatOnlyJsonSerializerSettings;
            return BesManager.GetAllBesData(filter, settings).Select(row => row.Id).ToArray();
        }

        [Fact]
        public void GetDistinctPeriods_ListsTheCompanysPeriodsNewestFirst()
        {
            using (new TestDatabase())
            {
                var periods = BesManager.GetDistinctPeriods().Select(period => period.PerStr);

                // PerStr formats the month as two digits, then a dot, then the year, and the query
                // orders newest first, so February comes before January.
                Assert.Equal(new[] { "02.2026", "01.2026" }, periods);
            }
        }

        [Fact]
        public void GetAllBesData_AppliesEachFilter()
        {
            using (new TestDatabase())
            {
                // With only the Vkn set, every filter is off, so both rows come back in Id order.
                Assert.Equal(new[] { 1, 2 }, Ids(new DataFilterDto { Vkn = TestDatabase.Vkn }));
                // GetAllInPeriod(2026, 1) sets Year and Month, which the SQL turns into an exact
                // match on that period.
                Assert.Equal(new[] { 1 }, BesManager.GetAllInPeriod(2026, 1).Select(row => row.Id));
                Assert.Equal(new[] { 1 }, Ids(new DataFilterDto { Vkn = TestDatabase.Vkn, FileName = "OCAK" }));
                // The firm match ignores case, so the lowercase "bex" still finds row 2.
                Assert.Equal(new[] { 2 }, Ids(new DataFilterDto { Vkn = TestDatabase.Vkn, Firm = "bex" }));
                Assert.Equal(new[] { 2 }, Ids(new DataFilterDto { Vkn = TestDatabase.Vkn, DataType = DataType.Collection }));
                Assert.Equal(new[] { 2 }, Ids(new DataFilterDto { Vkn = TestDatabase.Vkn, CollectionFileNumber = "200" }));
                Assert.Equal(new[] { 1 }, Ids(new DataFilterDto { Vkn = TestDatabase.Vkn, IdentityNumber = "99999" }));
                // The name and the status must hold for the same customer: "kaya" with Active
                // keeps row 2, while "ayşe" with Active on the next line finds no such customer.
                Assert.Equal(new[] { 2 }, Ids(new DataFilterDto { Vkn = TestDatabase.Vkn, NameSurname = "kaya", PolicyStatus = PolicyStatus.Active }));
                Assert.Empty(Ids(new DataFilterDto { Vkn = TestDatabase.Vkn, NameSurname = "ayşe", PolicyStatus = PolicyStatus.Active }));
            }
        }

        [Fact]
        public void GetSingleAndGetJsonBytes_ReadTheStoredFile()
        {
            using (var database = new TestDatabase())
            {
                var customers = BesManager.GetSingle(1, BesParams.DefaultJsonSerializerSettings).RequestCompanyInfo.CustomerInfo;
                BesManager.GetJsonBytes(1, out var file);
                // Id 99 has no row, so the out value is null and no exception is thrown.
                BesManager.GetJsonBytes(99, out var missing);

                Assert.Equal(new[] { "Ayşe Yılmaz", "Mehmet Demir" }, customers.Select(customer => customer.NameSurname));
                // The collection-level settings leave CustomerInfo null even though the stored
                // JSON contains customers.
                Assert.Null(BesManager.GetSingle(1, BesParams.TahsilatOnlyJsonSerializerSettings).RequestCompanyInfo.CustomerInfo);
                Assert.Equal(database.StoredJson(1), file);
                Assert.Null(missing);
            }
        }

        [Fact]
        public void Delete_RemovesTheRowAndFailsForAMissingOne()
        {
            using (new TestDatabase())
            {
                Assert.True(BesManager.Delete(2).Success);
                BesManager.GetJsonBytes(2, out var file);
                // Deleting a row that is already gone returns Success false with a message instead
                // of throwing.
                var again = BesManager.Delete(2);

                Assert.Null(file);
                Assert.False(again.Success);
                Assert.False(string.IsNullOrEmpty(again.ErrorDescription));
            }
        }

        [Fact]
        public void ValidateDbConnection_ReportsAMissingDatabase()
        {
            using (new TestDatabase())
            {
                var validator = new BesParamsValidator();
                validator.ValidateDbConnection();
                Assert.True(BesParams.CanConnectToDb);
                Assert.Equal(string.Empty, validator.ErrMessages);

                // Mode=ReadWrite stops SQLite from creating the missing file, so the open fails
                // and the check records an error.
                BesParams.ConnectionString = $"Data Source={Path.GetTempPath()}/missing-selrabex.db;Mode=ReadWrite";
                validator.ValidateDbConnection();

                Assert.False(BesParams.CanConnectToDb);
                Assert.True(BesParams.HasErrors);
                // ErrMessages was empty after the first check, so the text now starts with this
                // failure's line.
                Assert.StartsWith("Veritabanı bağlantısı kurulamadı: ", validator.ErrMessages);
            }
        }
    }
}

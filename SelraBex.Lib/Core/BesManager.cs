/*
 * Handles the program's database and web service work. Each SQLite query on the BesData table goes
 * through Run, which opens a new connection from BesParams.ConnectionString, and each JSON POST to
 * the BES service goes through Post. Login stores the token that later Post calls send; before a
 * successful Login no Token header is sent at all. A row is set to Sent when
 * RequestBulkCustomerInfo stores the RequestId the service returned. RespondBulkCustomerRequest
 * later reads that RequestId back, merges the service's answers into the stored JSON, writes the
 * file back and sets the row to Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelraBex.Lib.DataModel;
using SelraBex.Lib.Enums;
using SelraBex.Lib.Extensions;

namespace SelraBex.Lib.Core
{
    public static class BesManager
    {
        /// <summary>
        /// The token of the last login; the service calls after it send it as the header "Token".
        /// </summary>
        private static string _token;

        /// <summary>
        /// Lists each year and month that has at least one row for the configured Vkn, newest
        /// first. DISTINCT collapses duplicates, so two files of January 2026 give one entry, and
        /// an empty table gives an empty list.
        /// </summary>
        public static List<PeriodDto> GetDistinctPeriods()
        {
            return Run("SELECT DISTINCT Year, Month FROM BesData WHERE Vkn = @vkn ORDER BY Year DESC, Month DESC",
                command =>
                {
                    var periods = new List<PeriodDto>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            periods.Add(new PeriodDto { Year = reader.GetInt32(0), Month = reader.GetInt32(1) });
                        }
                    }
                    return periods;
                }, ("@vkn", BesParams.Vkn));
        }

        /// <summary>
        /// Year 0 is the all-periods entry. The collection file number and the customer filters are
        /// looked up in each file's JSON, read with the given settings.
        /// </summary>
        public static List<CompanyInfoDto> GetAllBesData(DataFilterDto filter, JsonSerializerSettings settings)
        {
            // A filter value of 0 switches its clause off, so a DataFilterDto left at its defaults
            // matches every row of the Vkn. For example, Year 2026 with Month 1 keeps only January
            // 2026 rows, while Year 0 ignores Month entirely. The enum filters are compared by
            // their int value, and each enum's None member is 0.
            const string sql = "SELECT Id, FileName, OperationDate, Firm, JsonData FROM BesData WHERE Vkn = @vkn" +
                               " AND (@year = 0 OR (Year = @year AND Month = @month))" +
                               " AND (@dataType = 0 OR DataType = @dataType)" +
                               " AND (@contType = 0 OR ContType = @contType)" +
                               " AND (@fileStatus = 0 OR FileStatus = @fileStatus) ORDER BY Id";

            return Run(sql, command =>
            {
                var result = new List<CompanyInfoDto>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // File name and firm are matched here in memory rather than in SQL, as
                        // case-insensitive substrings, and an empty filter passes every row. This
                        // check runs before the JSON is decoded, so a rejected row is never
                        // parsed.
                        if (!Matches(reader.GetString(1), filter.FileName) || !Matches(reader.GetString(3), filter.Firm))
                            continue;

                        // Decodes the whole stored file with the caller's settings. With
                        // TahsilatOnlyJsonSerializerSettings CustomerInfo stays null, so a caller
                        // that sets a detail filter must pass settings that read the list;
                        // otherwise the Any call below throws on the null list.
                        var companyInfo = ReadJson((byte[])reader["JsonData"], settings).RequestCompanyInfo;

                        // This is a substring match too, so the filter "200" also matches a file
                        // numbered 1200.
                        if (!Matches(companyInfo.CollectionFileNumber, filter.CollectionFileNumber))
                            continue;

                        // A row passes only when at least one customer meets every detail filter
                        // at once; a name matching one customer and an identity number matching
                        // another is not enough. PolicyStatus None skips the status test.
                        // Otherwise the stored int must equal the enum's value, so Active must be
                        // stored as 1.
                        if (filter.HasDetailFilter && !companyInfo.CustomerInfo.Any(customer =>
                                Matches(customer.IdentityNumber, filter.IdentityNumber)
                                && Matches(customer.NameSurname, filter.NameSurname)
                                && (filter.PolicyStatus == PolicyStatus.None || customer.PolicyStatus == (int)filter.PolicyStatus)))
                            continue;

                        // Only the id, file name and operation date reach the list. A NULL
                        // OperationDate becomes null, because GetDateTime is not called for it.
                        result.Add(new CompanyInfoDto
                        {
                            Id = reader.GetInt32(0),
                            FileName = reader.GetString(1),
                            OperationDate = reader.IsDBNull(2) ? (DateTime?)null : reader.GetDateTime(2)
                        });
                    }
                }
                return result;
            }, ("@vkn", filter.Vkn), ("@year", filter.Year), ("@month", filter.Month), ("@dataType", (int)filter.DataType),
                ("@contType", (int)filter.ContType), ("@fileStatus", (int)filter.FileStatus));
        }

        /// <summary>
        /// Lists one period of the configured company with no other filter, reading only the
        /// collection level of each file.
        /// </summary>
        public static List<CompanyInfoDto> GetAllInPeriod(int year, int month)
        {
            var filter = new DataFilterDto { Vkn = BesParams.Vkn, Year = year, Month = month };
            return GetAllBesData(filter, BesParams.TahsilatOnlyJsonSerializerSettings);
        }

        /// <summary>
        /// Returns null when no row has the id, because GetJsonBytes then yields null.
        /// </summary>
        public static BulkCustomerInfoRequest GetSingle(int id, JsonSerializerSettings settings)
        {
            byte[] file;
            GetJsonBytes(id, out file);
            return file == null ? null : ReadJson(file, settings);
        }

        public static void GetJsonBytes(int id, out byte[] file)
        {
            // ExecuteScalar gives null when no row matches, and the as-cast turns a value that is
            // not a blob into null as well, so the out value is null in both cases.
            file = Run("SELECT JsonData FROM BesData WHERE Id = @id", command => command.ExecuteScalar() as byte[], ("@id", id));
        }

        /// <summary>
        /// Reports both a missing row and a database exception as Success false with a message,
        /// instead of throwing. The count returned by ExecuteNonQuery tells a missing row apart
        /// from a deleted one.
        /// </summary>
        public static BaseResponse Delete(int id)
        {
            try
            {
                var deleted = Run("DELETE FROM BesData WHERE Id = @id", command => command.ExecuteNonQuery(), ("@id", id));
                if (deleted == 0)
                    return new BaseResponse { ErrorDescription = "Silinecek kayıt bulunamadı" };

                return new BaseResponse { Success = true };
            }
            catch (Exception ex)
            {
                return new BaseResponse { ErrorDescription = $"Veritabanı hatası: {ex.Message}" };
            }
        }

        /// <summary>
        /// Posts the configured user name, password and Vkn as JSON properties with those names. On
        /// success the reply's Token replaces any earlier token; a failure keeps the old one.
        /// </summary>
        public static BaseResponse Login()
        {
            var body = JsonConvert.SerializeObject(new { BesParams.UserName, BesParams.Password, BesParams.Vkn });
            var response = Post("login", new StringContent(body, Encoding.UTF8, "application/json"), out var reply);

            if (response.Success)
                _token = (string)reply["Token"];

            return response;
        }

        /// <summary>
        /// Sends the stored file bytes unchanged as the JSON body. The row is updated only after a
        /// successful reply, with the service's RequestId, status Sent and the local time; a
        /// failure leaves the row as it was.
        /// </summary>
        public static BaseResponse RequestBulkCustomerInfo(int id, byte[] file)
        {
            var content = new ByteArrayContent(file);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            var response = Post("RequestBulkCustomerInfo", content, out var reply);

            if (response.Success)
            {
                Run("UPDATE BesData SET RequestId = @requestId, FileStatus = @fileStatus, OperationDate = @operationDate WHERE Id = @id",
                    command => command.ExecuteNonQuery(), ("@requestId", (string)reply["RequestId"]),
                    ("@fileStatus", (int)FileStatus.Sent), ("@operationDate", DateTime.Now), ("@id", id));
            }

            return response;
        }

        /// <summary>
        /// Writes the service's answer for each customer, matched by IdentityNumber, into the
        /// stored JSON, so that the customer list and the policy-status filter show it.
        /// </summary>
        public static BaseResponse RespondBulkCustomerRequest(int id)
        {
            // Reads the RequestId that RequestBulkCustomerInfo stored. For a row that was never
            // sent the value is null, and the body then carries a null RequestId.
            var requestId = Run("SELECT RequestId FROM BesData WHERE Id = @id", command => command.ExecuteScalar() as string, ("@id", id));
            var body = JsonConvert.SerializeObject(new { RequestId = requestId });
            var response = Post("RespondBulkCustomerRequest", new StringContent(body, Encoding.UTF8, "application/json"), out var reply);

            if (!response.Success)
                return response;

            byte[] file;
            GetJsonBytes(id, out file);
            // The file is edited as a parsed JObject, so every stored property survives the
            // rewrite, including properties the model classes do not declare.
            var json = JObject.Parse(Encoding.UTF8.GetString(file));

            foreach (var customer in json["RequestCompanyInfo"]["CustomerInfo"])
            {
                // Each stored customer takes the first answer with the same IdentityNumber. A
                // customer that has no answer keeps its old values.
                var answer = reply["CustomerInfo"].FirstOrDefault(c => (string)c["IdentityNumber"] == (string)customer["IdentityNumber"]);
                if (answer == null)
                    continue;

                customer["PolicyStatus"] = answer["PolicyStatus"];
                customer["FundChoice"] = answer["FundChoice"];
            }

            // Writes the JSON back compact, in UTF-8, and marks the row Completed even when no
            // customer matched an answer.
            Run("UPDATE BesData SET JsonData = @jsonData, FileStatus = @fileStatus WHERE Id = @id", command => command.ExecuteNonQuery(),
                ("@jsonData", Encoding.UTF8.GetBytes(json.ToString(Formatting.None))), ("@fileStatus", (int)FileStatus.Completed), ("@id", id));

            return response;
        }

        /// <summary>
        /// Opens a fresh connection for each call and disposes it when execute returns, so all
        /// reading has to finish inside the delegate. A reader kept past that point can no longer
        /// be used. Null parameter values are bound as DBNull, which SQL compares as NULL.
        /// </summary>
        internal static T Run<T>(string commandText, Func<SqliteCommand, T> execute, params (string Name, object Value)[] parameters)
        {
            using (var connection = new SqliteConnection(BesParams.ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = commandText;
                foreach (var parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
                }
                return execute(command);
            }
        }

        /// <summary>
        /// Uses the system proxy, with the credentials ProxySettingsDialog asked for when it found one.
        /// </summary>
        internal static HttpClient CreateClient()
        {
            var handler = new HttpClientHandler();
            if (!string.IsNullOrEmpty(BesParams.ProxyUserName))
                handler.DefaultProxyCredentials = new NetworkCredential(BesParams.ProxyUserName, BesParams.ProxyPassword);

            // The handler uses the system proxy by default, and credentials are added only when a
            // proxy user name is set. Disposing the returned client also disposes the handler.
            return new HttpClient(handler);
        }

        /// <summary>
        /// A refusal, an HTTP error or no connection comes back as Success false with the reason,
        /// never as an exception: the windows show ErrorDescription.
        /// </summary>
        private static BaseResponse Post(string call, HttpContent content, out JObject reply)
        {
            // reply stays null on every failure path, so callers must check Success before they
            // read it.
            reply = null;
            try
            {
                using (var client = CreateClient())
                {
                    // Each call builds a new client, so the header always carries the token that
                    // is current at the time of the call.
                    if (_token != null)
                        client.DefaultRequestHeaders.Add("Token", _token);

                    // Blocks on .Result. A failed send therefore arrives as an AggregateException,
                    // which GetBaseException unwraps for the message below.
                    var httpResponse = client.PostAsync(BesParams.ServiceUrl + call, content).Result;
                    if (!httpResponse.IsSuccessStatusCode)
                        return new BaseResponse { ErrorDescription = $"BES servisi hata döndü: {(int)httpResponse.StatusCode} {httpResponse.ReasonPhrase}" };

                    reply = JObject.Parse(httpResponse.Content.ReadAsStringAsync().Result);
                    // A 2xx reply is read as a BaseResponse, so Success comes from the body
                    // itself; a body without a Success property gives false.
                    return reply.ToObject<BaseResponse>();
                }
            }
            catch (Exception ex)
            {
                return new BaseResponse { ErrorDescription = $"BES servisine ulaşılamadı: {ex.GetBaseException().Message}" };
            }
        }

        private static BulkCustomerInfoRequest ReadJson(byte[] file, JsonSerializerSettings settings)
        {
            return JsonConvert.DeserializeObject<BulkCustomerInfoRequest>(Encoding.UTF8.GetString(file), settings);
        }

        /// <summary>
        /// A null or empty filter matches anything, even a null source; otherwise a null source
        /// never matches. For example, source "Bex Ltd" with value "bex" gives true.
        /// </summary>
        private static bool Matches(string source, string value)
        {
            return string.IsNullOrEmpty(value) || (source != null && source.InvariantContains(value));
        }
    }
}

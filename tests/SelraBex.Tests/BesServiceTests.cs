/*
 * Tests BesManager and BesParamsValidator against a stub HTTP service and a fresh temporary
 * database, both created for each test. The _database field initializer runs before the
 * constructor body, so the database settings in BesParams are in place before the service URL and
 * credentials are set and the server is started. BesParams is static, so tests change its values
 * freely and rely on the next constructor to reset them. Dispose closes the listener and deletes
 * the database after every test.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BesService;
using SelraBex.Lib.Core;
using SelraBex.Lib.Enums;
using Xunit;

namespace SelraBex.Tests
{
    /// <summary>
    /// Runs against stubs/BesService, started in-process on a free loopback port.
    /// </summary>
    public class BesServiceTests : IDisposable
    {
        /// <summary>
        /// Listener returned by BesServer.Start; it is closed in Dispose so the port is released.
        /// </summary>
        private readonly HttpListener _service;
        private readonly TestDatabase _database = new TestDatabase();

        public BesServiceTests()
        {
            // The URL must be set before Start, because the same string is given to the server.
            BesParams.ServiceUrl = $"http://127.0.0.1:{FreePort()}/";
            BesParams.UserName = "bes";
            BesParams.Password = "secret";
            // The server gets the same credentials as BesParams, so Login succeeds until a test
            // changes one side.
            _service = BesServer.Start(BesParams.ServiceUrl, "bes", "secret");
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port; stopping the listener releases it
        /// for the service.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A port that has just been released and has nothing listening on it, so connections to it
        /// are refused.
        /// </summary>
        private static string ClosedPortUrl() => $"http://127.0.0.1:{FreePort()}/";

        /// <summary>
        /// Logs in, reads the stored JSON of row id and sends it, failing the test with the
        /// service's error text if the send is refused.
        /// </summary>
        private void Send(int id)
        {
            Assert.True(BesManager.Login().Success);
            BesManager.GetJsonBytes(id, out var file);
            var response = BesManager.RequestBulkCustomerInfo(id, file);
            Assert.True(response.Success, response.ErrorDescription);
        }

        [Fact]
        public void Login_SucceedsAndRefusesAWrongPassword()
        {
            Assert.True(BesManager.Login().Success);

            // Only the client password changes while the server still expects "secret", so this
            // login must be refused.
            BesParams.Password = "wrong";
            var response = BesManager.Login();

            Assert.False(response.Success);
            Assert.Equal("Kullanıcı adı veya şifre hatalı", response.ErrorDescription);
        }

        [Fact]
        public void RequestBulkCustomerInfo_MarksTheRowSent()
        {
            Send(1);

            // SQLite returns integers as long, so the enum is cast to long before comparing.
            Assert.Equal((long)FileStatus.Sent, _database.Scalar("SELECT FileStatus FROM BesData WHERE Id = 1"));
            Assert.IsType<string>(_database.Scalar("SELECT RequestId FROM BesData WHERE Id = 1"));
            // Row 1 is the only row in month 1 of 2026 (row 3 is in month 3), so Single finds
            // exactly one entry.
            Assert.NotNull(BesManager.GetAllInPeriod(2026, 1).Single().OperationDate);
        }

        [Fact]
        public void RespondBulkCustomerRequest_WritesTheRegistersStatuses()
        {
            Send(1);

            var response = BesManager.RespondBulkCustomerRequest(1);
            var customers = BesManager.GetSingle(1, BesParams.DefaultJsonSerializerSettings).RequestCompanyInfo.CustomerInfo;

            Assert.True(response.Success, response.ErrorDescription);
            Assert.Equal((long)FileStatus.Completed, _database.Scalar("SELECT FileStatus FROM BesData WHERE Id = 1"));
            // Row 1's two customers, in insertion order, with the PolicyStatus and FundChoice
            // values written from the service's answer.
            Assert.Equal(new[] { (1, 1), (3, 0) }, customers.Select(customer => (customer.PolicyStatus, customer.FundChoice)));
        }

        [Fact]
        public void RespondBulkCustomerRequest_FailsBeforeAnySend()
        {
            Assert.True(BesManager.Login().Success);

            // Row 2 was never sent, so there is no request to answer.
            var response = BesManager.RespondBulkCustomerRequest(2);

            Assert.False(response.Success);
            Assert.False(string.IsNullOrEmpty(response.ErrorDescription));
        }

        [Fact]
        public void Login_FailsWithoutExceptionWhenTheServiceIsNotRunning()
        {
            // With nothing listening, Login is expected to report a failure instead of throwing.
            BesParams.ServiceUrl = ClosedPortUrl();

            var response = BesManager.Login();

            Assert.False(response.Success);
            Assert.False(string.IsNullOrEmpty(response.ErrorDescription));
        }

        [Fact]
        public void ValidateServiceParameters_ReportsAMissingSetting()
        {
            var validator = new BesParamsValidator();
            validator.ValidateServiceParameters();
            // The settings from the constructor produce no messages.
            Assert.Equal(string.Empty, validator.ErrMessages);

            BesParams.UserName = "";
            validator.ValidateServiceParameters();

            Assert.True(BesParams.HasErrors);
            // Trim removes the whitespace around the single message.
            Assert.Equal("BES kullanıcı adı tanımlı değil", validator.ErrMessages.Trim());
        }

        [Fact]
        public void ValidateInternetConnection_FindsTheServiceAndMissesAClosedPort()
        {
            var validator = new BesParamsValidator();
            validator.ValidateInternetConnection();
            // The stub service is running at this point, so the check connects.
            Assert.Equal(ConnectionStatus.Connected, BesParams.ConnectionStatus);

            // Points the static URL at a closed port for the second check.
            BesParams.ServiceUrl = ClosedPortUrl();
            validator.ValidateInternetConnection();

            Assert.Equal(ConnectionStatus.NoConnection, BesParams.ConnectionStatus);
            Assert.StartsWith("İnternet bağlantısı kurulamadı: ", validator.ErrMessages);
        }

        /// <summary>
        /// Called by xUnit after each test.
        /// </summary>
        public void Dispose()
        {
            _service.Close();
            _database.Dispose();
        }
    }
}

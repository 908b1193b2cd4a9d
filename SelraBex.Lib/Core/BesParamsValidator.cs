/*
 * Runs the startup checks: a database query, a request to the service address and a check of the
 * configured values. The results go into BesParams flags and status and into one growing message
 * text. The three checks can therefore run in any order on one instance, with ErrMessages shown
 * once at the end. HasErrors is only ever set to true here and is never cleared.
 */
using System;
using System.Net;
using System.Text;
using SelraBex.Lib.Enums;

namespace SelraBex.Lib.Core
{
    /// <summary>
    /// The startup checks. None of them throws: each failure adds its line to ErrMessages and sets
    /// BesParams.HasErrors.
    /// </summary>
    public class BesParamsValidator
    {
        /// <summary>
        /// Gathers one line for each failure across all checks run on this instance.
        /// </summary>
        private readonly StringBuilder _errMessages = new StringBuilder();

        public string ErrMessages => _errMessages.ToString();

        public void ValidateDbConnection()
        {
            try
            {
                // The query succeeds only if the database opens and the BesData table exists; the
                // count itself is discarded.
                BesManager.Run("SELECT COUNT(*) FROM BesData", command => command.ExecuteScalar());
                BesParams.CanConnectToDb = true;
            }
            catch (Exception ex)
            {
                BesParams.CanConnectToDb = false;
                AddError($"Veritabanı bağlantısı kurulamadı: {ex.Message}");
            }
        }

        /// <summary>
        /// A proxy is no error: MainWindow asks for its credentials before it sends.
        /// </summary>
        public void ValidateInternetConnection()
        {
            if (!Uri.TryCreate(BesParams.ServiceUrl, UriKind.Absolute, out var serviceUri))
            {
                // ValidateServiceParameters reports the setting.
                BesParams.ConnectionStatus = ConnectionStatus.NoConnection;
                return;
            }

            try
            {
                // GetProxy returns the target itself when no proxy applies, so any other address
                // means requests go through a proxy. In that case the status is set and no test
                // request is made. A null DefaultWebProxy counts as a direct connection.
                var proxyUri = WebRequest.DefaultWebProxy?.GetProxy(serviceUri);
                if (proxyUri != null && proxyUri != serviceUri)
                {
                    BesParams.ConnectionStatus = ConnectionStatus.ProxyExists;
                    return;
                }

                using (var client = BesManager.CreateClient())
                {
                    // Any HTTP answer counts as connected, even an error status. Only a failed
                    // send throws here, wrapped in an AggregateException by Wait.
                    client.GetAsync(serviceUri).Wait();
                }
                BesParams.ConnectionStatus = ConnectionStatus.Connected;
            }
            catch (Exception ex)
            {
                BesParams.ConnectionStatus = ConnectionStatus.NoConnection;
                AddError($"İnternet bağlantısı kurulamadı: {ex.GetBaseException().Message}");
            }
        }

        public void ValidateServiceParameters()
        {
            // Every value is checked without stopping at the first failure, so all missing
            // settings are reported together.
            if (string.IsNullOrEmpty(BesParams.ServiceUrl))
                AddError("BES servis adresi tanımlı değil");
            else if (!Uri.TryCreate(BesParams.ServiceUrl, UriKind.Absolute, out _))
                AddError("BES servis adresi geçerli değil");

            if (string.IsNullOrEmpty(BesParams.UserName))
                AddError("BES kullanıcı adı tanımlı değil");

            if (string.IsNullOrEmpty(BesParams.Password))
                AddError("BES şifresi tanımlı değil");

            if (string.IsNullOrEmpty(BesParams.Vkn))
                AddError("Vergi kimlik numarası tanımlı değil");
        }

        private void AddError(string message)
        {
            _errMessages.AppendLine(message);
            BesParams.HasErrors = true;
        }
    }
}

// Stand-in for the BES web service, a government server that cannot be reached from here. It keeps
// its tokens and requests in memory and answers each customer from its policy register,
// policies.json. Start: dotnet run --project stubs/BesService -- <url> <userName> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelraBex.Lib.DataModel;
using SelraBex.Lib.Enums;

namespace BesService
{
    public class BesServer
    {
        private readonly string _userName;
        private readonly string _password;
        private readonly List<CustomerInfo> _policies;
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, List<CustomerInfo>> _requests = new Dictionary<string, List<CustomerInfo>>();

        private BesServer(string userName, string password)
        {
            _userName = userName;
            _password = password;
            _policies = JsonConvert.DeserializeObject<List<CustomerInfo>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "policies.json")));
        }

        public static void Main(string[] args)
        {
            Start(args[0], args[1], args[2]);
            Console.WriteLine($"BES servisi {args[0]} adresinde çalışıyor");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Serves url in the background until the returned listener is stopped.
        /// </summary>
        public static HttpListener Start(string url, string userName, string password)
        {
            var server = new BesServer(userName, password);
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() => server.Serve(listener));
            return listener;
        }

        private void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        body = reader.ReadToEnd();
                    }

                    object reply;
                    try
                    {
                        reply = Handle(context.Request.Url.Segments.Last(), context.Request.Headers["Token"], body);
                    }
                    catch (Exception ex)
                    {
                        reply = Refuse(ex.Message);
                    }

                    if (reply == null)
                    {
                        response.StatusCode = 404;
                        continue;
                    }

                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                    response.ContentType = "application/json";
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// The answer of one call, or null for a call it does not know.
        /// </summary>
        private object Handle(string call, string token, string body)
        {
            if (call == "login")
            {
                var login = JObject.Parse(body);
                if ((string)login["UserName"] != _userName || (string)login["Password"] != _password)
                    return Refuse("Kullanıcı adı veya şifre hatalı");

                var newToken = Guid.NewGuid().ToString("N");
                _tokens.Add(newToken);
                return new { Success = true, Token = newToken };
            }

            if (call != "RequestBulkCustomerInfo" && call != "RespondBulkCustomerRequest")
                return null;

            if (token == null || !_tokens.Contains(token))
                return Refuse("Oturum açılmamış");

            if (call == "RequestBulkCustomerInfo")
            {
                var customers = JsonConvert.DeserializeObject<BulkCustomerInfoRequest>(body)?.RequestCompanyInfo?.CustomerInfo;
                if (customers == null || customers.Count == 0)
                    return Refuse("Dosyada müşteri bilgisi bulunamadı");

                var newRequestId = Guid.NewGuid().ToString("N");
                _requests[newRequestId] = customers;
                return new { Success = true, RequestId = newRequestId };
            }

            var requestId = (string)JObject.Parse(body)["RequestId"] ?? string.Empty;
            if (!_requests.TryGetValue(requestId, out var requested))
                return Refuse($"Talep bulunamadı: {requestId}");

            var answers = requested.Select(customer =>
            {
                var policy = _policies.FirstOrDefault(p => p.IdentityNumber == customer.IdentityNumber);
                return new CustomerInfo
                {
                    IdentityNumber = customer.IdentityNumber,
                    NameSurname = customer.NameSurname,
                    PolicyStatus = policy?.PolicyStatus ?? (int)PolicyStatus.NotFound,
                    FundChoice = policy?.FundChoice ?? customer.FundChoice
                };
            });
            return new { Success = true, CustomerInfo = answers };
        }

        private static object Refuse(string reason)
        {
            return new { Success = false, ErrorDescription = reason };
        }
    }
}

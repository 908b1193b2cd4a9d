/*
 * Holds the program's shared settings and state as static properties. The five configured values
 * are read from appSettings when the class is first used, and they can be overwritten afterwards,
 * as the tests do with ConnectionString. The validator and the proxy dialog fill in the rest. The
 * class also provides the two JSON settings used to read stored files.
 */
using System;
using System.Configuration;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SelraBex.Lib.Enums;

namespace SelraBex.Lib.Core
{
    /// <summary>
    /// The settings come from the program's App.config appSettings.
    /// </summary>
    public static class BesParams
    {
        public static string ConnectionString { get; set; } = ConfigurationManager.AppSettings["ConnectionString"];
        /// <summary>
        /// A missing key leaves its property null. ValidateServiceParameters reports a missing
        /// ServiceUrl, UserName, Password or Vkn, but not a missing ConnectionString.
        /// </summary>
        public static string ServiceUrl { get; set; } = ConfigurationManager.AppSettings["ServiceUrl"];
        public static string UserName { get; set; } = ConfigurationManager.AppSettings["UserName"];
        public static string Password { get; set; } = ConfigurationManager.AppSettings["Password"];
        public static string Vkn { get; set; } = ConfigurationManager.AppSettings["Vkn"];

        public static bool CanConnectToDb { get; set; }
        public static bool HasErrors { get; set; }
        public static ConnectionStatus ConnectionStatus { get; set; }
        public static string ProxyUserName { get; set; }
        public static string ProxyPassword { get; set; }

        /// <summary>
        /// Both values are read from the clock at every access and are not fixed at startup.
        /// </summary>
        public static int CurrentMonth => DateTime.Now.Month;
        public static int CurrentYear => DateTime.Now.Year;

        public static JsonSerializerSettings DefaultJsonSerializerSettings { get; } = new JsonSerializerSettings();

        /// <summary>
        /// Skips the customer lists, so that only the collection (tahsilat) level of a file is read.
        /// </summary>
        public static JsonSerializerSettings TahsilatOnlyJsonSerializerSettings { get; } =
            new JsonSerializerSettings { ContractResolver = new TahsilatOnlyContractResolver() };

        /// <summary>
        /// Newtonsoft.Json calls this for every type it resolves, so a property named CustomerInfo
        /// is skipped on any class and at any depth.
        /// </summary>
        private class TahsilatOnlyContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // The |= keeps a property that the base resolver had already ignored. When a file
                // is read, the list is skipped and stays null.
                property.Ignored |= property.PropertyName == "CustomerInfo";
                return property;
            }
        }
    }
}

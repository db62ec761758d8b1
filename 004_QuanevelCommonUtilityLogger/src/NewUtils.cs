using System;
using System.Configuration;
using System.Text;

namespace Quanevel.Common.Utility.Logger
{
    /// <summary>
    /// Client and user facts that LogManager sends with an error report. The addresses come from
    /// appSettings; the user fields start empty and are set once the program knows the user.
    /// </summary>
    public static class NewUtils
    {
        public static string UserOrgid { get; set; }

        /// <summary>
        /// "0" until sign-in, so that ErrorInfoUpload can parse it.
        /// </summary>
        public static string UserType { get; set; } = "0";

        public static string Personid { get; set; } = string.Empty;

        public static string Name { get; set; } = string.Empty;

        public static string LoginPlatformCode { get; set; } = string.Empty;

        public static string PlatformCode { get; set; } = string.Empty;

        public static string Client_Version
        {
            get { return ConfigurationManager.AppSettings["Version"]; }
        }

        public static string ErrorInfoUpload
        {
            get { return ConfigurationManager.AppSettings["ErrorInfoUpload"]; }
        }

        public static string EncodeBase64(Encoding encode, string source)
        {
            return Convert.ToBase64String(encode.GetBytes(source ?? string.Empty));
        }
    }
}

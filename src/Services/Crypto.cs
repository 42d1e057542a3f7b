/*
 * Reads connection settings (user, password, host, database and Web API URL) from one current-user
 * registry key into a dynamic bundle, decrypting the password through Security first. A missing
 * key yields a bundle with no members; a missing value becomes an empty string.
 */
using Act.Security.Cryptography;

namespace ActOutlookAddIn.Services
{
    using System.Dynamic;

    using Microsoft.Win32;

    internal static class Crypto
    {
        // Decrypts the user's stored password
        internal static string Decrypt(string inPassword)
        {
            var security = new Security();
            // The instance is passed by ref, so this call may replace it before Decrypt runs.
            DebugHelper.InitDebugSession(ref security);
            return security.Decrypt(inPassword);
        }

        internal static dynamic GetAuthBundle()
        {
            dynamic auth = new ExpandoObject();

            // The using declaration closes the key when the method exits, on the early return too.
            using var rk = Registry.CurrentUser.OpenSubKey("Software\\ACT\\APFWOutlookAddressBooks\\1");
            if (rk is null)
            {
                // Reading a member such as auth.User from this empty ExpandoObject throws
                // RuntimeBinderException at the caller.
                return auth;
            }

            var rkTemp = rk.GetValue("user");
            string rkUser = (rkTemp == null) ? string.Empty : rkTemp.ToString();

            rkTemp = rk.GetValue("password");
            string rkPassword = (rkTemp == null) ? string.Empty : rkTemp.ToString();
            // Runs even when no password value exists, so Decrypt then receives an empty string.
            rkPassword = Decrypt(rkPassword);

            rkTemp = rk.GetValue("host");
            string rkHost = (rkTemp == null) ? string.Empty : rkTemp.ToString();

            rkTemp = rk.GetValue("database");
            string rkDatabase = (rkTemp == null) ? string.Empty : rkTemp.ToString();

            rkTemp = rk.GetValue("WebAPIURL");
            string rkUrl = (rkTemp == null) ? string.Empty : rkTemp.ToString();

            auth.User = rkUser;
            auth.Password = rkPassword;
            auth.Host = rkHost;
            auth.Database = rkDatabase;
            auth.WebAPIUrl = rkUrl;
            return auth;
        }
    }
}

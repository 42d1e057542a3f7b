// Stand-in for the CRM's password library (Act.Security.Cryptography): not the real scheme.
// The saved password is Base64 of its UTF-8 text; Decrypt reverses that.
using System;
using System.Text;

namespace Act.Security.Cryptography
{
    public class Security
    {
        public string Decrypt(string encrypted)
        {
            if (string.IsNullOrEmpty(encrypted))
            {
                return string.Empty;
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(encrypted));
        }
    }

    public static class DebugHelper
    {
        // The real library starts a debug session here; the stand-in has none to start.
        public static void InitDebugSession(ref Security security)
        {
        }
    }
}

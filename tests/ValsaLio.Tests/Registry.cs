/*
 * Builds the registry settings the service reads: Values gives defaults with an encoded password,
 * callers may alter entries, and Write replaces the key with exactly that set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace ValsaLio.Tests
{
    /// <summary>Writes the service's settings where a 64-bit process reads them.</summary>
    internal static class PathsKey
    {
        public const string SubKey = "Software\\Wow6432Node\\Dralanix\\Paths";

        /// <summary>The registry's form of a password: each character's code plus 114, in code page 1252.</summary>
        public static string Encode(string password)
        {
            // Example: 'A' (65) becomes byte 179; a character above 141 wraps past 255 in the byte
            // cast.
            return Encoding.GetEncoding(1252).GetString(password.Select(c => (byte)(c + 114)).ToArray());
        }

        public static void Write(IDictionary<string, string> values)
        {
            // The false flag tolerates a missing key; deleting first drops values an earlier test
            // left behind.
            Registry.LocalMachine.DeleteSubKeyTree(SubKey, false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SubKey))
                foreach (var pair in values)
                    key.SetValue(pair.Key, pair.Value);
        }

        public static Dictionary<string, string> Values(string server, string password)
        {
            return new Dictionary<string, string>
            {
                { "SERVER", server }, { "DATABASENAME", "Dralanix" }, { "LOGIN", "valsalio" },
                { "PASSWORD", Encode(password) }, { "Reports", "Reports" }, { "Custom", "Custom" }, { "WinAuth", "0" },
            };
        }
    }
}

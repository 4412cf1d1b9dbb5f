// Stand-in for Windows' "reg import FILE": reads a .reg file (UTF-16 or UTF-8) and writes its
// keys with their string and dword values into Mono's registry through Microsoft.Win32.Registry.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace RegImport
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RegImport.exe FILE.reg");
                return 2;
            }
            RegistryKey key = null;
            foreach (string raw in File.ReadAllLines(args[0], Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (key != null) key.Close();
                    key = OpenKey(line.Substring(1, line.Length - 2));
                }
                else if (line.StartsWith("\"") && key != null)
                {
                    int eq = line.IndexOf("\"=", 1);
                    string name = Unescape(line.Substring(1, eq - 1));
                    string data = line.Substring(eq + 2);
                    // Only string and dword data are written as reg import writes them: hex: data
                    // is stored as a string with its outer characters cut, @ default values are
                    // skipped, and a [-key] deletion line throws.
                    if (data.StartsWith("dword:"))
                        key.SetValue(name, int.Parse(data.Substring(6), NumberStyles.HexNumber), RegistryValueKind.DWord);
                    else
                        key.SetValue(name, Unescape(data.Substring(1, data.Length - 2)), RegistryValueKind.String);
                }
            }
            if (key != null) key.Close();
            Console.WriteLine("The operation completed successfully.");
            return 0;
        }

        private static RegistryKey OpenKey(string path)
        {
            int slash = path.IndexOf('\\');
            string hive = path.Substring(0, slash);
            RegistryKey root = hive == "HKEY_LOCAL_MACHINE" ? Registry.LocalMachine
                : hive == "HKEY_CURRENT_USER" ? Registry.CurrentUser
                : throw new NotSupportedException("hive " + hive);
            return root.CreateSubKey(path.Substring(slash + 1));
        }

        private static string Unescape(string s)
        {
            return s.Replace("\\\"", "\"").Replace("\\\\", "\\");
        }
    }
}

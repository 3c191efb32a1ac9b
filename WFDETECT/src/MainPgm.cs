/*
 * Reports whether .NET Framework 4.0 and 4.5 or later are installed and writes the answer to the
 * file named by the first command-line argument. Main stores that path in a static field. The
 * registry scan then sets two static flags and writes them to the file. Any exception, such as a
 * missing argument or registry key, ends the program without writing anything.
 */
using System;

namespace WFDETECT
{
    internal static class MainPgm
    {
        private static string fileOutput;
        /// <summary>
        /// Both flags start false and are only ever set to true during the scan.
        /// </summary>
        private static bool v40 = false;
        private static bool v45aVyssi = false;

        [STAThread]
        public static void Main()
        {
            try
            {
                // Index 0 is the program path, so index 1 is the first user argument. If it is
                // missing, the exception is caught below.
                fileOutput = Environment.GetCommandLineArgs().GetValue(1).ToString();
                GetVersionFromRegistry();
            }
            catch (Exception)
            {
            }
        }

        private static void GetVersionFromRegistry()
        {
            Microsoft.Win32.RegistryKey rkBaseKey;
            Microsoft.Win32.RegistryKey rkNetKey;
            Int32 iKlic;

            System.Text.StringBuilder buildOut = new System.Text.StringBuilder();

            // An empty machine name opens the local machine's HKLM hive.
            rkBaseKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "");
            // If the key is missing, the next call throws. The finally block still disposes the
            // base key.
            rkNetKey = rkBaseKey.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\");
            try
            {
                string[] subkeyNames;
                subkeyNames = rkNetKey.GetSubKeyNames();

                foreach (string subKeyName in subkeyNames)
                {
                    if (subKeyName.StartsWith("v")) // v4.0 nebo v3.5
                    {
                        Microsoft.Win32.RegistryKey rkSubKey;
                        rkSubKey = rkNetKey.OpenSubKey(subKeyName);
                        string sVersion;
                        // The placeholder default marks keys that have no Version value of their
                        // own.
                        sVersion = (string)rkSubKey.GetValue("Version", "neexistuje");
                        // da se neco pod tim nazvem?
                        if (sVersion != "neexistuje")
                        {
                            // muzu se podivat jaka verze je pod tim. "4.5.50709" vraci 45
                            iKlic = int.Parse(sVersion.Substring(0, 3).Replace(".", ""));
                            // For example, "4.0.30319" becomes "4.0", then "40". Only exactly 40
                            // counts here.
                            if (iKlic == 40) v40 = true;
                        }
                        else
                        {
                            // mel parent key, z nej zalozit novy a projit subkeys
                            string[] subkeyNames2;
                            // Keys without their own version keep it in child keys, which are
                            // checked one by one.
                            subkeyNames2 = rkSubKey.GetSubKeyNames();

                            foreach (string subKeyName2 in subkeyNames2)
                            {
                                Microsoft.Win32.RegistryKey hk2 = rkSubKey.OpenSubKey(subKeyName2);
                                sVersion = (string)hk2.GetValue("Version", "");
                                hk2.Dispose();
                                // Too short for the three-character substring. This also skips
                                // missing values, which default to "".
                                if (sVersion.Length < 3) continue;
                                // tady by mohl byt problem se spacem za cislem staticke...
                                iKlic = int.Parse(sVersion.Substring(0, 3).Replace(".", ""));
                                // For example, "4.8.04084" becomes 48, and 48 is at least 45.
                                if (iKlic >= 45) v45aVyssi = true;
                            }
                        }
                        rkSubKey.Dispose();
                    }
                }
            }
            finally
            {
                if (rkNetKey != null)
                    rkNetKey.Dispose();
                rkBaseKey.Dispose();
            }

            buildOut.Append(string.Format("4.0: {0}\r\n", v40));
            buildOut.Append(string.Format("4.5: {0}", v45aVyssi));

            // Passing false overwrites any existing file instead of appending to it.
            Microsoft.VisualBasic.FileIO.FileSystem.WriteAllText(fileOutput, buildOut.ToString(), false, System.Text.Encoding.GetEncoding("windows-1250"));
        }
    }
}

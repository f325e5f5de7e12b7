namespace reg
{
    using System;
    using Microsoft.Win32;
    
    // Stand-in for Windows' reg.exe, doing only what del-env calls: "delete KEY /v NAME /f" on the
    // registry that Mono keeps.
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var slash = args[1].IndexOf('\\');
            var hive = args[1].Substring(0, slash) == "HKCU" ? Registry.CurrentUser : Registry.LocalMachine;
            using (var key = hive.OpenSubKey(args[1].Substring(slash + 1), true))
            {
                if (key == null || key.GetValue(args[3]) == null)
                {
                    Console.Error.WriteLine("ERROR: key or value not found.");
                    return 1;
                }
                key.DeleteValue(args[3]);
                return 0;
            }
        }
    }
}

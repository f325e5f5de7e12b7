namespace del_env
{
    using System;
    using Microsoft.Win32;
    
    // Stand-in, off Windows, for Environment.SetEnvironmentVariable's User and Machine targets: it
    // writes the variable into Mono's registry.
    internal static class Environment
    {
        public static void SetEnvironmentVariable(string name, string value, EnvironmentVariableTarget target)
        {
            using (var key = target == EnvironmentVariableTarget.User
                                 ? Registry.CurrentUser.CreateSubKey(@"Environment\")
                                 : Registry.LocalMachine.CreateSubKey(
                                     @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment\"))
            {
                // A null or empty value deletes the variable, as on Windows.
                if (string.IsNullOrEmpty(value))
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }
    }
}

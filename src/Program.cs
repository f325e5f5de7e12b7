/*
 * Removes a whole environment variable, or one entry from a semicolon-separated variable, at user
 * or machine scope. With a name only, it runs reg.exe to delete the registry value and returns
 * that tool's exit code. With a value as well, it reads the raw registry string, drops each
 * matching entry and writes the rest back through Environment.SetEnvironmentVariable. An
 * expandable registry value is then written again with its original kind. With fewer than two
 * arguments it prints usage.
 */
namespace del_env
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Microsoft.Win32;
    
    internal static class Program
    {
        /// <summary>
        /// Only "USER" selects the current user's key; any other target, including a misspelled
        /// one, falls through to the machine key, opened writable.
        /// </summary>
        private static RegistryKey GetRegistryScope(string target)
        {
            switch (target)
            {
                case "USER":
                    return Registry.CurrentUser.OpenSubKey(@"Environment\", true);
                default:
                    return
                        Registry.LocalMachine.OpenSubKey(
                            @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment\", true);
            }
        }
        
        private static string GetVarValue(RegistryKey key, string name)
        {
            // Without expansion, %NAME% references come back as stored, so the rewrite keeps them;
            // a null key or a missing value yields "".
            return key == null
                       ? ""
                       : key.GetValue(name, "", RegistryValueOptions.DoNotExpandEnvironmentNames).ToString();
        }
        
        private static EnvironmentVariableTarget GetTarget(string target)
        {
            switch (target)
            {
                case "USER":
                    return EnvironmentVariableTarget.User;
                default:
                    return EnvironmentVariableTarget.Machine;
            }
        }
        
        private static string QuoteArgument(string value)
        {
            // Backslashes before a quote are doubled and the quote is escaped, so a"b becomes
            // "a\"b"; trailing backslashes are doubled so dir\ becomes "dir\\" and does not escape
            // the closing quote.
            var escaped = Regex.Replace(value ?? "", @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
        
        private static void Main(string[] args)
        {
            if (args.Length >= 2)
            {
                var target = args[0];
                var name = args[1];
                if (args.Length >= 3)
                {
                    // Arguments after the name are rejoined with spaces, and every caret is
                    // removed before matching.
                    var value = string.Join(" ", args, 2, args.Length - 2).Replace("^", "");
                    var registryScope = GetRegistryScope(target);
                    var varValue = GetVarValue(registryScope, name);
                    // The kind is only queried when a value was found, so a null key never reaches
                    // GetValueKind.
                    var kind = varValue == "" ? RegistryValueKind.String : registryScope.GetValueKind(name);
                    var paths = varValue.Split(';');
                    // Matching is exact and case-sensitive, and all copies are removed: removing
                    // C:\a from "C:\a;C:\b;C:\a" leaves "C:\b".
                    var newValue =
                        string.Join(";", paths.Where(val => val != value).ToArray());
                    Environment.SetEnvironmentVariable(name, newValue, GetTarget(target));
                    // An expandable value is written back as one.
                    if (kind == RegistryValueKind.ExpandString && newValue != "")
                    {
                        using (var key = GetRegistryScope(target))
                        {
                            key.SetValue(name, newValue, kind);
                        }
                    }
                    // The key may be null when it could not be opened.
                    registryScope?.Dispose();
                    return;
                }
                else
                {
                    var process = Process.Start(
                        new ProcessStartInfo
                            {
                                FileName = "reg.exe",
                                Arguments =
                                    target == "USER"
                                        ? "delete \"HKCU\\Environment\" /v " + QuoteArgument(name) + " /f "
                                        : "delete \"HKLM\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment\" /v "
                                          + QuoteArgument(name) + " /f ",
                                WindowStyle = ProcessWindowStyle.Hidden
                            });
                    // Waiting lets the tool's exit code become this program's exit code.
                    process.WaitForExit();
                    System.Environment.ExitCode = process.ExitCode;
                    return;
                }
            }
            Console.WriteLine("del-env.exe {USER | MACHINE} {name} [value]");
        }
    }
}

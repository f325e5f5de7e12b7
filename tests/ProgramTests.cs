/*
 * Tests run del-env.exe under mono as a child process, with the stubs directory put ahead of PATH,
 * and check the registry Mono keeps through Open, Set and Get. Each test seeds values, runs the
 * tool with a command line, then asserts what remains. Run returns only standard output.
 */
namespace del_env.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;
    using Xunit;
    
    public class ProgramTests
    {
        private static string Run(string arguments)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            var info = new ProcessStartInfo("mono", "del-env.exe " + arguments)
                           {
                               WorkingDirectory = dir,
                               UseShellExecute = false,
                               RedirectStandardOutput = true
                           };
            // The ':' separator is the Unix one, so programs in stubs are found before others of
            // the same name.
            info.EnvironmentVariables["PATH"] =
                Path.GetFullPath(Path.Combine(dir, "../../../../stubs")) + ":" + info.EnvironmentVariables["PATH"];
            using (var process = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
        
        private static RegistryKey Open(string target)
        {
            // Any target other than "USER" opens the machine key, and CreateSubKey makes the key
            // if it is missing.
            return target == "USER"
                       ? Registry.CurrentUser.CreateSubKey(@"Environment")
                       : Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");
        }
        
        private static void Set(string target, string name, string value, RegistryValueKind kind = RegistryValueKind.String)
        {
            using (var key = Open(target))
            {
                key.SetValue(name, value, kind);
                // The value is flushed before the separate mono process reads the registry.
                key.Flush();
            }
        }
        
        private static object Get(string target, string name)
        {
            using (var key = Open(target))
            {
                // GetValue gives null for an absent value, which the deletion cases assert.
                return key.GetValue(name);
            }
        }
        
        [Fact]
        public void PrintsUsageWithFewerThanTwoArguments()
        {
            Assert.Equal("del-env.exe {USER | MACHINE} {name} [value]", Run("USER").Trim());
        }
        
        [Theory]
        [InlineData("USER", "DEL_ENV_LIST", "a;A;;b;a", "a", "A;;b")]
        [InlineData("MACHINE", "DEL_ENV_LIST", @"C:\bin;D:\x", @"C:^\bin", @"D:\x")]
        [InlineData("USER", "DEL_ENV_LAST", "a", "a", null)]
        public void RemovesEveryMatchingEntry(string target, string name, string initial, string value, string expected)
        {
            Set(target, name, initial);
            Run(target + " " + name + " \"" + value.Replace(@"\", @"\\") + "\"");
            // Removing the only entry, as in the last case, leaves no value, so null is expected.
            Assert.Equal(expected, Get(target, name));
        }
        
        [Fact]
        public void JoinsTheWordsOfAnUnquotedValue()
        {
            Set("USER", "DEL_ENV_SPACES", "a b;c");
            // The unquoted words arrive as two arguments and must be joined with a space to match
            // "a b".
            Run("USER DEL_ENV_SPACES a b");
            Assert.Equal("c", Get("USER", "DEL_ENV_SPACES"));
        }
        
        [Fact]
        public void KeepsAnExpandableValueExpandable()
        {
            Set("USER", "DEL_ENV_EXPAND", "%DEL_ENV_ROOT%;b", RegistryValueKind.ExpandString);
            Run("USER DEL_ENV_EXPAND b");
            Assert.Equal(RegistryValueKind.ExpandString, Open("USER").GetValueKind("DEL_ENV_EXPAND"));
        }
        
        [Theory]
        [InlineData("USER", "DEL_ENV_GONE", "DEL_ENV_GONE")]
        [InlineData("MACHINE", @"A""B\", @"""A\""B\\""")]
        public void DeletesWholeVariable(string target, string name, string argument)
        {
            Set(target, name, "x");
            Set(target, "DEL_ENV_KEPT", "y");
            // The quoted argument "A\"B\\" parses to the name A"B\, since \" yields a quote and \\
            // before the closing quote yields one backslash.
            Run(target + " " + argument);
            Assert.Null(Get(target, name));
            // DEL_ENV_KEPT checks that only the named variable is deleted.
            Assert.Equal("y", Get(target, "DEL_ENV_KEPT"));
        }
    }
}

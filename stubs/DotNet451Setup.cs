// Stand-in for the .NET Framework 4.5.1 installer (NDP451-KB2858728-x86-x64-AllOS-ENU.exe):
// records .NET 4.5.1 in the registry where SysInfo.HasDotNetFramework451 looks for it.
using System;
using Microsoft.Win32;

internal static class DotNet451Setup
{
    private static void Main(string[] args)
    {
        using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
        {
            key.SetValue("Release", 378675, RegistryValueKind.DWord);
        }

        Console.WriteLine($".NET Framework 4.5.1 installed ({string.Join(" ", args)}).");
    }
}

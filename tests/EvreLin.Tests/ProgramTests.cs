using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class ProgramTests
{
    private static Process Start(string tmp, string args)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "EvreLin.exe " + args);
        info.WorkingDirectory = Path.GetDirectoryName(typeof(ProgramTests).Assembly.Location);
        info.UseShellExecute = false;
        // The IPC port is a socket in the temporary folder: this one is the test's own.
        info.EnvironmentVariables["TMPDIR"] = tmp;
        info.EnvironmentVariables["LOCALAPPDATA"] = tmp;
        info.EnvironmentVariables["APPDATA"] = tmp;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        return Process.Start(info);
    }

    [Fact]
    public void SecondStartAsksTheFirstCopyToShowItsWindow_AndExits()
    {
        string tmp = Path.Combine(Path.GetTempPath(), "evrelin-start-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tmp);
        Process first = Start(tmp, "/autostartup");
        try
        {
            for (int i = 0; i < 300 && !File.Exists(Path.Combine(tmp, "EvreLin")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(Path.Combine(tmp, "EvreLin")));
            Process second = Start(tmp, "");
            Assert.True(second.WaitForExit(30000));
            Assert.Equal(0, second.ExitCode);
            Assert.False(first.HasExited);
        }
        finally
        {
            if (!first.HasExited)
            {
                first.Kill();
            }
        }
    }
}

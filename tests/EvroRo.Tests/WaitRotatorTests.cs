using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvroRo.Utils;
using Xunit;

/// <summary>
/// The waiting animation that the login window shows while the portal opens: waiting.exe, started
/// and ended by WaitRotator.
/// </summary>
public class WaitRotatorTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string Pids = Path.Combine(Bin, "waiting.pids");

    // A waiting.exe that notes its process id and waits, where the test host (run in the test
    // folder) finds it, and the folder it starts in: the viewer's code base folder, which reads
    // here as a relative "file:" path.
    static WaitRotatorTests()
    {
        string exe = Path.Combine(Bin, "waiting.exe");
        File.WriteAllText(exe, "#!/bin/sh\necho $$ >> '" + Pids + "'\nexec sleep 30\n");
        Process.Start("chmod", "+x " + exe).WaitForExit();
        Directory.CreateDirectory(Path.GetDirectoryName(typeof(WaitRotator).Assembly.CodeBase));
    }

    // the ids of the waiting processes so far, once those just started have noted theirs
    static int[] Started()
    {
        Thread.Sleep(1000);
        return File.Exists(Pids) ? File.ReadAllLines(Pids).Select(int.Parse).ToArray() : new int[0];
    }

    static bool Ended(int pid)
    {
        try
        {
            return Process.GetProcessById(pid).WaitForExit(5000);
        }
        catch (ArgumentException)
        {
            return true;
        }
    }

    [Fact]
    public void ASecondRotatorSharesTheRunningProcessAndItEnds()
    {
        int before = Started().Length;
        using (new WaitRotator())
        using (new WaitRotator())
        {
            Started();
        }
        Assert.All(Started().Skip(before), pid => Assert.True(Ended(pid)));
    }

    [Fact]
    public void StartAfterTheProcessHasExitedStartsItAgain()
    {
        int before = Started().Length;
        using (new WaitRotator())
        {
            Started();
        }
        Assert.True(Ended(Started().Last()));

        WaitRotator.Start();
        int[] started = Started().Skip(before).ToArray();
        WaitRotator.Stop();

        Assert.Equal(2, started.Length);
        Assert.True(Ended(started.Last()));
    }
}

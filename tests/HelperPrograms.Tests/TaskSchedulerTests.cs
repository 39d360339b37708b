using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using TaskScheduler;
using Xunit;

public class TaskSchedulerTests
{
    private readonly string _root = TestFolders.Fresh("tasks");

    private static void Main(params string[] args)
    {
        typeof(EvreLinTaskHandler).Assembly.GetType("TaskScheduler.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
    }

    /// <summary>The registered task as the Task Scheduler stand-in keeps it, or null.</summary>
    private XElement Task(string name)
    {
        string record = Path.Combine(_root, "Tasks", name + ".xml");
        return File.Exists(record) ? XElement.Load(record) : null;
    }

    [Fact]
    public void AddsRunsAndDeletesATask()
    {
        string marker = Path.Combine(_root, "ran");
        string program = Path.Combine(_root, "firmware check.sh");
        File.WriteAllText(program, "#!/bin/sh\necho ran > '" + marker + "'\n");
        Process.Start("chmod", "+x '" + program + "'").WaitForExit();

        Main("FOTA", "-a", "-p", _root + "/firmware", "check.sh");
        XElement task = Task("FOTA");
        Assert.Equal(program, task.Element("Exec").Attribute("Path").Value);
        Assert.Equal("", task.Element("Exec").Attribute("Arguments").Value);
        Assert.Equal("false", task.Element("Settings").Attribute("DisallowStartIfOnBatteries").Value);
        Assert.Equal("P1D", task.Element("Settings").Attribute("ExecutionTimeLimit").Value);
        Assert.Contains("repeating every 01:00:00 for 1.00:00:00", task.Element("Trigger").Value);

        Main("FOTA", "-r");
        for (int i = 0; i < 100 && !File.Exists(marker); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(File.Exists(marker));

        Main("FOTA", "-d");
        Assert.Null(Task("FOTA"));
    }

    [Fact]
    public void NoArgumentPrintsUsageAndAnUnknownProductActsOnEvreLin()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Main();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("[EvreLin|AlririoPIM|FOTA] [-d] [-a [-p PATH]] [-r]", output.ToString());
        Assert.False(Directory.Exists(Path.Combine(_root, "Tasks")));

        Main("Phone", "-a");
        Assert.Equal(new[] { "EvreLin.xml" }, Directory.GetFiles(Path.Combine(_root, "Tasks")).Select(Path.GetFileName));
        Assert.Equal("EvreLin", Task("EvreLin").Element("Exec").Attribute("Arguments").Value);
    }
}

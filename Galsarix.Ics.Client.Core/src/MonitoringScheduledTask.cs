/*
 * Registers a Windows Task Scheduler task during construction. The task runs the monitoring
 * executable from the application's base directory once a day under the SYSTEM account.
 * Registration uses CreateOrUpdate at a fixed folder path, so building this class again updates
 * the same task and adds no copy. Failures go to the optional error handler and never escape the
 * constructor.
 */
namespace Galsarix.Ics.Client.Core
{
  using System;
  using System.Diagnostics;
  using System.IO;

  using Microsoft.Win32.TaskScheduler;

  public class MonitoringScheduledTask
  {
    private const string PATH = "Galsarix Software\\Galsarix ICS Monitoring";

    public MonitoringScheduledTask(IErrorHandling errorHandling)
    {
      try
      {
        Ensure();
      }
      catch (Exception ex)
      {
        // When errorHandling is null, the failure is dropped without any record.
        errorHandling?.Report(ex, "Failed to ensure scheduled task for monitoring");
      }
    }

    private static void Ensure()
    {
      using (var taskService = new TaskService())
      {
        var taskDefinition = taskService.NewTask();

        taskDefinition.RegistrationInfo.Description = "Monitoring of the Galsarix ICS service";
        taskDefinition.Settings.DisallowStartIfOnBatteries = false;
        taskDefinition.Settings.DisallowStartOnRemoteAppSession = false;
        taskDefinition.Settings.Enabled = true;
        // If a previous run is still going when the next one starts, the older instance is
        // stopped.
        taskDefinition.Settings.MultipleInstances = TaskInstancesPolicy.StopExisting;
        taskDefinition.Settings.Priority = ProcessPriorityClass.Normal;
        taskDefinition.Settings.RestartCount = 3;
        taskDefinition.Settings.RunOnlyIfIdle = false;
        taskDefinition.Settings.RunOnlyIfNetworkAvailable = false;
        // Lets a run that was missed while the machine was off start as soon as possible
        // afterwards.
        taskDefinition.Settings.StartWhenAvailable = true;
        taskDefinition.Settings.StopIfGoingOnBatteries = false;
        taskDefinition.Settings.Volatile = false;
        taskDefinition.Settings.WakeToRun = false;

        // A start boundary of midnight today with DaysInterval 1 gives a daily run at 00:00 local
        // time, and each run is limited to 30 minutes.
        var dailyTrigger = new DailyTrigger()
        {
          Enabled = true,
          ExecutionTimeLimit = TimeSpan.FromMinutes(30),
          Id = "GalsarixIcsMonitoringScheduledTask",
          DaysInterval = 1,
          StartBoundary = DateTime.Today
        };

        taskDefinition.Triggers.Add(dailyTrigger);
        // The executable is resolved next to the running application; arguments and working
        // directory are left unset.
        taskDefinition.Actions.Add(new ExecAction(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Galsarix.Ics.Client.Monitoring.exe"), null, null));

        // The ServiceAccount logon type with SYSTEM needs no password, hence the null.
        taskService.RootFolder.RegisterTaskDefinition(
           PATH,
           taskDefinition,
           TaskCreation.CreateOrUpdate,
           "SYSTEM",
           null,
           TaskLogonType.ServiceAccount,
           null);
      }
    }
  }
}

/*
 * Checks start-up behaviour against the shared running program: the initialization and web API
 * messages, a second API start failing on the URL it already holds, and a bad password in the DAT
 * file making a second MainScreen fail with the MySQL error written to the ErrorLog files. The
 * last test restores the file and reloads configuration in finally, so later tests still connect.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FT.GenericBL;
using NetNetAdminScheduler;
using Xunit;

[Collection("Scheduler")]
public class StartupTests
{
    private readonly Scheduler scheduler;

    public StartupTests(Scheduler scheduler)
    {
        this.scheduler = scheduler;
    }

    [Fact]
    public void Start_completes_initialization_and_serves_the_api()
    {
        scheduler.WaitFor("NetNetAdmin Scheduler initialization Completed");
        scheduler.WaitFor("Web API Server has started at " + ConfigManager.NETNETADMIN_SCHEDULER_API_URL);
        Assert.Equal("NetNetAdmin Scheduler", scheduler.OnScreen(() => scheduler.Screen.Text));
        Assert.True(scheduler.OnScreen(() => scheduler.Control<Button>("btnStart").Enabled));
    }

    [Fact]
    public void A_url_already_bound_fails_to_start_the_api()
    {
        // This runs on the test thread while the first server already holds the URL.
        scheduler.Screen.StartRestAPIService();
        scheduler.WaitFor("Failed to start Web API Server at " + ConfigManager.NETNETADMIN_SCHEDULER_API_URL);
    }

    [Fact]
    public void A_wrong_connection_string_fails_initialization_and_logs_the_cause()
    {
        File.WriteAllText(Scheduler.DatFile, Scheduler.ConnString.Replace("Password=netnetadmin", "Password=wrong"));
        try
        {
            // The new form's status lines are read together with the first form's, so WaitFor
            // finds its failure message.
            scheduler.Show(() => new MainScreen());
            scheduler.WaitFor("Failed to initialise.......NetNetAdmin Scheduler");
            // Aggregate throws if no ErrorLog file exists, which also fails the test.
            string log = Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory, "ErrorLog_*.txt").Select(File.ReadAllText).Aggregate((a, b) => a + b);
            Assert.Contains("Access denied for user 'netnetadmin'", log);
        }
        finally
        {
            File.WriteAllText(Scheduler.DatFile, Scheduler.ConnString);
            // Configuration is reloaded from the database with the restored file so later tests
            // see the correct values.
            GenericConfigManager.PopulateConfigParamsFromDB(Scheduler.DatFile, "12");
        }
    }
}

/*
 * Runs the program once for the whole "Scheduler" test collection and gives tests ways to reach
 * its UI, its database, its web API and the cache service. The constructor empties and seeds the
 * tables and sets configuration flags. It then starts an SMTP server that writes to a fresh
 * maildir, opens MainScreen on its own STA thread with a message loop, waits for the start-up
 * Redis sync to fail, and only then starts the cache service. OnScreen, Control, Lines and WaitFor
 * marshal reads onto the UI thread, and Until is the polling loop that both WaitFor and process
 * start-up use. Dispose kills the child processes and removes the copied DAT file and the
 * migration log files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FT.GenericBL;
using MySqlConnector;
using NetNetAdminScheduler;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// xUnit creates one Scheduler for all classes marked with this collection name and disposes it
/// after the last of them.
/// </summary>
[CollectionDefinition("Scheduler")]
public class SchedulerCollection : ICollectionFixture<Scheduler> { }

/// <summary>
/// The program as a user starts it: MainScreen on its own UI thread against the loaded schema, with
/// USER_DATA_IN_REDIS_FLAG ON, the SMTP server from Debian's aiosmtpd and the cache stand-in of stubs/.
/// The cache stand-in is down while MainScreen starts, so the start-up Redis sync fails.
/// </summary>
public class Scheduler : IDisposable
{
    /// <summary>
    /// This is four folders above the test output folder, and it is used to find
    /// stubs/cache-service.js.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    public static readonly string DatFile = Path.Combine(Application.StartupPath, "SingleConStrings.DAT");
    /// <summary>
    /// This is read from the copy in the test output folder, so it keeps the good value even when a
    /// test overwrites DatFile, and it is used to restore that file.
    /// </summary>
    public static readonly string ConnString = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SingleConStrings.DAT")).Trim();
    /// <summary>
    /// This relies on the connection string containing exactly Database=WebAdmin; otherwise it
    /// equals ConnString.
    /// </summary>
    public static readonly string OdinConnString = ConnString.Replace("Database=WebAdmin", "Database=ODIN");
    /// <summary>
    /// The GUID gives each fixture its own empty maildir, so the first mail found belongs to this
    /// run.
    /// </summary>
    public readonly string MailDir = Path.Combine(Path.GetTempPath(), "nna-mail-" + Guid.NewGuid().ToString("N"));
    public MainScreen Screen;
    /// <summary>
    /// This holds every form opened through Show, and Lines reads the status lists of all of them.
    /// </summary>
    private readonly List<Form> forms = new List<Form>();
    private Process cache, smtp;
    private static readonly HttpClient http = new HttpClient();

    public Scheduler()
    {
        // MainScreen reads SingleConStrings.DAT beside the exe: here the test host's
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SingleConStrings.DAT"), DatFile, true);
        // Each run starts from the same rows: migration, Redis and ODIN user data are removed,
        // sync statuses are reset to 0, and fixed SI templates and column settings are inserted.
        Sql(@"DELETE FROM tbl_WAUser; DELETE FROM tbl_WAManager; DELETE FROM tbl_WAMigrationTemplate; DELETE FROM tbl_WAMigrationTemplateManager;
              DELETE FROM tbl_WAMigrationTemplateCategory; DELETE FROM tbl_WAUserMigrationSchedule; DELETE FROM tbl_WABulkMigratedUser;
              DELETE FROM tbl_WAMigrationErrorLog; DELETE FROM tbl_WAMigrationControl; DELETE FROM tbl_WARedisUploadStatus; DELETE FROM tbl_WASITemplate;
              DELETE FROM tbl_WAColumnPreference; DELETE FROM tbl_WAColumnDetails; DELETE FROM tbl_WARedisFailedRequest; DELETE FROM ODIN.tbl_ODINUser;
              UPDATE tbl_WARedisDataSyncStatus SET nStatus = 0;
              INSERT INTO tbl_WASITemplate (sTemplateId, sTemplateName) VALUES ('SI1', 'Equity'), ('SI2', 'Derivatives');
              INSERT INTO tbl_WAColumnPreference (sUserId, sScreenName, sColumns) VALUES ('U1', 'OrderBook', 'Symbol,Qty');
              INSERT INTO tbl_WAColumnDetails (sScreenName, sColumnName, nColumnOrder) VALUES ('OrderBook', 'Symbol', 1), ('OrderBook', 'Qty', 2);");
        // These are set before MainScreen is constructed so its start-up sees them.
        ConfigManager.USER_DATA_IN_REDIS_FLAG = "ON";
        ConfigManager.REDIS_FAILED_REQUEST_AUTO_SYNC = "ON";
        ConfigManager.NETNETADMIN_SCHEDULER_UPLOADTYPE_INTERVAL = 3000;
        // This returns only once something accepts connections on port 2525.
        smtp = Run("/usr/bin/python3", "-m aiosmtpd -n -l localhost:2525 -c aiosmtpd.handlers.Mailbox " + MailDir, 2525);
        var ready = new ManualResetEvent(false);
        var ui = new Thread(() =>
        {
            // Screen is still null at this point, so Show creates the form directly on this
            // thread, which then runs its message loop.
            Screen = (MainScreen)Show(() => new MainScreen());
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        // The constructor blocks until Screen is assigned, so the later Invoke calls have a form
        // to target.
        ready.WaitOne();
        // The cache service is started only after this message appears, so the failure is seen at
        // start-up and later tests find the cache running.
        WaitFor("Redis sync for Column Details has failed.");
        StartCache();
    }

    /// <summary>Opens another MainScreen on the UI thread; its messages are read with the first one's</summary>
    public Form Show(Func<Form> create)
    {
        Func<Form> open = () => { Form form = create(); form.Show(); lock (forms) forms.Add(form); return form; };
        // After the first form exists, new forms are created through Invoke on the UI thread that
        // owns the message loop.
        return Screen == null ? open() : (Form)Screen.Invoke(open);
    }

    /// <summary>
    /// Invoke blocks until the delegate has run on the UI thread and hands back its result.
    /// </summary>
    public T OnScreen<T>(Func<T> read) => (T)Screen.Invoke(read);

    /// <summary>
    /// Controls holds only direct children of the first MainScreen, so a control nested in a
    /// container is not found by name.
    /// </summary>
    public T Control<T>(string name) where T : System.Windows.Forms.Control => (T)Screen.Controls[name];

    public List<string> Lines()
    {
        lock (forms)
            return OnScreen(() => forms.SelectMany(f => ((ListView)f.Controls["lv_StatusBox"]).Items.Cast<ListViewItem>().Select(i => i.Text)).ToList());
    }

    public string WaitFor(string text, int seconds = 30)
    {
        // Matching is by substring, and the first matching line is returned.
        return Until(() => Lines().FirstOrDefault(l => l.Contains(text)), seconds, "the list to show: " + text + "\n" + string.Join("\n", Lines()));
    }

    public static T Until<T>(Func<T> read, int seconds, string what)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        // The first read happens at once and later reads come every 250 ms until the deadline. A
        // value counts as done if it is non-null and not false, so a string, even an empty one,
        // ends the wait.
        for (T value = read(); ; Thread.Sleep(250), value = read())
        {
            if (value != null && !value.Equals(false)) return value;
            // The deadline is checked only after a failed read, so a read that succeeds just after
            // the deadline still returns.
            if (DateTime.Now > end) throw new TimeoutException("Waited for " + what);
        }
    }

    public static void Sql(string sql) => Scalar(sql);

    /// <summary>
    /// Each call opens its own connection, and the using block closes it. ExecuteScalar gives the
    /// first column of the first row, or null when there are no rows.
    /// </summary>
    public static object Scalar(string sql)
    {
        using (var connection = new MySqlConnection(ConnString))
        {
            connection.Open();
            return new MySqlCommand(sql, connection).ExecuteScalar();
        }
    }

    public static JObject Post(string route, object body)
    {
        var content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
        // The calls block on .Result, and the body is parsed as JSON whatever the HTTP status is.
        var response = http.PostAsync(ConfigManager.NETNETADMIN_SCHEDULER_API_URL + "API/UserData/" + route, content).Result;
        return JObject.Parse(response.Content.ReadAsStringAsync().Result);
    }

    /// <summary>The posts the cache stand-in holds under the key and type, each an array of records</summary>
    public static JArray Cache(string key, string type)
    {
        // The key is escaped for the query string but the type is passed as given.
        return JArray.Parse(http.GetStringAsync(ConfigManager.CACHE_SERVICE_URL + "data?key=" + Uri.EscapeDataString(key) + "&type=" + type).Result);
    }

    public void StartCache() => cache = Run("node", Path.Combine(Root, "stubs", "cache-service.js"), new Uri(ConfigManager.CACHE_SERVICE_URL).Port);

    public void StopCache()
    {
        cache.Kill();
        // Waiting for exit means the process is gone before this returns, so a following
        // StartCache can bind the same port.
        cache.WaitForExit();
    }

    private static Process Run(string file, string arguments, int port)
    {
        // Readiness is judged only by whether a TCP connection to localhost on the port succeeds,
        // tried for up to 20 seconds.
        Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
        Until(() => { try { new TcpClient("localhost", port).Close(); return true; } catch (SocketException) { return false; } }, 20, file + " on port " + port);
        return process;
    }

    public void Dispose()
    {
        // Processes that have already exited, or were never started, are skipped.
        foreach (Process process in new[] { cache, smtp })
            if (process != null && !process.HasExited) process.Kill();
        File.Delete(DatFile);
        // the mailed error logs: under Mono a folder and files named "<test host folder>\MigrationLogs..."
        string logs = Application.StartupPath + "\\MigrationLogs";
        // Backslash is not a path separator here, so GetDirectoryName gives the parent of the
        // start-up folder, and the files whose full path starts with the logs text are deleted.
        foreach (string file in Directory.GetFiles(Path.GetDirectoryName(logs)).Where(f => f.StartsWith(logs)))
            File.Delete(file);
        if (Directory.Exists(logs))
            Directory.Delete(logs, true);
    }
}

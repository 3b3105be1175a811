/*
 * Runs scheduled user migrations from a Windows Forms window and shows their progress in a status
 * list. The constructor loads configuration from the database and reads the email template. When
 * the Redis flag is on, it also starts the Redis processors and a self-hosted OWIN web API.
 * Pressing Start reads the active schedules, loads each one's migration template and starts one
 * long-running task per schedule. Each task sleeps until its next run time, then calls
 * ExecuteSchedule, which migrates users, collects manager details and the error log, and emails a
 * report through either Chilkat or System.Net.Mail. Every status line from any thread goes through
 * AddStatusToScreen into Common.UIMessageQueue, and ProcessUIMessages moves those lines onto the
 * ListView on the UI thread.
 */
using Chilkat;
using FT.AdminBL;
using FT.GenericBL;
using Microsoft.Owin.Hosting;
using System;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NetNetAdminScheduler
{
    public partial class MainScreen : Form
    {
        /// <summary>
        /// HTML wrapper read once by GetTemplate during construction. MailBody puts the report
        /// table in place of its %%=MESSAGE=%% marker. When it is empty, the email body is the bare
        /// table.
        /// </summary>
        string strEmailTemplate = string.Empty;
        /// <summary>
        /// Replaced on every Start click. Each schedule task holds the token of the source that was
        /// current when it started, so Stop cancels only the tasks started by the latest click. The
        /// message-pump task holds the token of the constructor's source, and that source is
        /// replaced by the first Start click.
        /// </summary>
        CancellationTokenSource cancelTokenSrc;
        SmtpClient smtpClient;

        public MainScreen()
        {
            try
            {
                InitializeComponent();
                // Created before the message-pump task so that task can be given a token. It also
                // makes Stop usable even if Start never runs.
                cancelTokenSrc = new CancellationTokenSource();
                // Started first so the status lines queued by the rest of the constructor have a
                // consumer. The consumer waits a second before its first read. A line it dequeues
                // before the window handle exists is discarded rather than put back.
                Task.Factory.StartNew(() => { ProcessUIMessages(); },
                                                        cancelTokenSrc.Token,
                                                        TaskCreationOptions.LongRunning,
                                                        TaskScheduler.Current);
                // Both buttons stay disabled until the database configuration has loaded. If
                // PopulateConfigParamsFromDB throws, the catch below leaves Start disabled for the
                // life of the window.
                btnStart.Enabled = false;
                btnStop.Enabled = false;
                // Populate SingleConnection parameters from DB settings
                GenericConfigManager.PopulateConfigParamsFromDB(Application.StartupPath + @"\SingleConStrings.DAT", "12");
                // Reached only when the configuration load returned without an exception.
                btnStart.Enabled = true;
                // GetTemplate logs its own failures and leaves strEmailTemplate empty, so a
                // missing template file does not stop construction.
                GetTemplate();

                // Exact, case-sensitive match: only "ON" starts the Redis work, and "on" or "On"
                // leave it off.
                if (ConfigManager.USER_DATA_IN_REDIS_FLAG == "ON")
                {

                    // To Verify IP Rediss Connection on startup 
                    Task.Factory.StartNew(() =>
                    {
                        // Fire-and-forget task. An exception thrown inside it is not seen by the
                        // constructor's catch block.
                        RedisDataUploader.WARedisDataSync();
                    });

                    // To Run Web API Task to get responese from other instances and create Start to listen web api for other instances
                    Task.Factory.StartNew(() =>
                    {
                        // Runs on a pool thread. StartRestAPIService reports only through the
                        // message queue, so it never touches the controls directly.
                        StartRestAPIService();
                    });

                    // Migration Process to Redis 
                    MigrationProcessor.StartProcessing();

                    // Process Rediss Pending request every 15 mints if instance is yet to recive Webapi responese from other instance
                    RedisDataUploader.StartProcessing();

                    // Process Redis Requst which are failed to save at first attempt 
                    if (ConfigManager.REDIS_FAILED_REQUEST_AUTO_SYNC == "ON")
                    {
                        RedisFailedRequestUpdater.StartProcessing();
                    }

                    // Logged only in the Redis branch, after all of the Redis processors have been
                    // asked to start.
                    AddStatusToScreen("Cache Service URL " + ConfigManager.CACHE_SERVICE_URL, Color.Green);
                }

                // Shown whether or not the Redis branch ran. this.Text is the window caption set
                // in InitializeComponent.
                AddStatusToScreen(this.Text + " initialization Completed ", Color.Green);
            }
            catch (Exception ex)
            {
                // Any failure during construction is logged and shown in red. The window still
                // opens with whatever state was reached.
                ErrorLog.WriteLog("MainScreen.cs", "MainScreen", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                AddStatusToScreen("Failed to initialise......." + this.Text, Color.Red);
            }
        }

        /// <summary>
        /// To Run Web API Task to get responese from other instances and create Start to listen web api for other instances
        /// </summary>
        public void StartRestAPIService()
        {
            // Read outside the try block so the catch block can include the URL in its message.
            var sAPIUrl = ConfigManager.NETNETADMIN_SCHEDULER_API_URL;
            try
            {
                // A null or empty URL skips the server entirely and logs no status line.
                if (!string.IsNullOrEmpty(sAPIUrl))
                {
                    // The host handle that WebApp.Start returns is not kept, so nothing in this
                    // class stops the listener. It runs until the process ends.
                    WebApp.Start<WEBAPI.Startup>(sAPIUrl);
                    AddStatusToScreen("Web API Server has started at " + sAPIUrl, Color.Green);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("MainScreen.cs", "StartRestAPIService", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                // A bad URL or a port that is already in use ends up here. The rest of the
                // constructor's startup is not affected.
                AddStatusToScreen("Failed to start Web API Server at " + sAPIUrl + " check service url and, logs for details ", Color.Red);
            }     
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // The buttons are flipped before any database work, so a second Start cannot be
            // clicked while the first one is still running.
            btnStart.Enabled = false;
            btnStop.Enabled = true;
            // A fresh source is needed because a source that Stop already cancelled would cancel
            // the new schedule tasks at once.
            cancelTokenSrc = new CancellationTokenSource();
            try
            {
                // Returns false when no schedule task was started. The buttons then stay with
                // Start disabled and Stop enabled, so Stop must be pressed before Start can be
                // tried again.
                if (StartUserMigrationSchedule())
                {
                    // These repeat the state set above. This handler already runs on the UI
                    // thread, so Invoke runs each delegate immediately.
                    btnStart.Invoke(new Action(() => { btnStart.Enabled = false; }));
                    btnStop.Invoke(new Action(() => { btnStop.Enabled = true; }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("MainScreen.cs", "btnStart_Click", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }

        /// <summary>
        /// Returns true if at least one schedule had its template loaded and its task started.
        /// Schedules whose templates fail to load are reported in red and skipped, and the others
        /// still start.
        /// </summary>
        private bool StartUserMigrationSchedule()
        {
            bool blnStartUserMigrationSchedule = false;
            AddStatusToScreen("Retrieving active user migration schedule from database");
            try
            {
                GenericResponse oGenericResponse = ScheduleUserMigration.GetSchedule(0, true);

                // A false status means the query itself failed, so the dataset is not read.
                if (oGenericResponse.ResponseStatus == true)
                {
                    DataSet dsActiveSchedule = oGenericResponse.ResponseDataset;

                    // Response code 2 is reported as a configuration problem and checked before
                    // the rows, so the rows are not read in that case.
                    if (oGenericResponse.ResponseCode == 2)
                    {
                        AddStatusToScreen("Please check configration settings in WebAdmin.\n", Color.Red);
                    }
                    else if (dsActiveSchedule.Tables[0].Rows.Count == 0)
                    {
                        AddStatusToScreen("No active user migration schedule found", Color.Red);
                    }
                    else
                    {
                        // The token is read once so that every task from this click shares it and
                        // Stop cancels them together.
                        CancellationToken cancelToken = cancelTokenSrc.Token;
                        foreach (DataRow drActiveSchedule in dsActiveSchedule.Tables[0].Rows)
                        {
                            Schedule ActiveSchedule = new Schedule(drActiveSchedule);
                            StringBuilder sbDisplayMessage = new StringBuilder();

                            // Daily schedules show only the start time. All other modes also show
                            // the end time and the poll interval.
                            if (ActiveSchedule.Mode == Schedule.MODE.DAILY)
                            {
                                sbDisplayMessage.Append(ActiveSchedule.ScheduleName).Append(" is active schedule with mode is Daily, ");
                                sbDisplayMessage.Append("Start Time ");
                                // Manual zero-padding of the TimeSpan parts. For example, 9 hours
                                // 5 minutes gives "09:05" and 14 hours 30 minutes gives "14:30".
                                if (ActiveSchedule.StartTime.Hours < 10)
                                {
                                    sbDisplayMessage.Append("0" + ActiveSchedule.StartTime.Hours );
                                }
                                else
                                {
                                    sbDisplayMessage.Append(ActiveSchedule.StartTime.Hours);
                                }
                                sbDisplayMessage.Append(":");
                                if (ActiveSchedule.StartTime.Minutes < 10)
                                {
                                    sbDisplayMessage.Append("0" + ActiveSchedule.StartTime.Minutes);
                                }
                                else
                                {
                                    sbDisplayMessage.Append(ActiveSchedule.StartTime.Minutes);
                                }
                            }
                            else
                            {
                                // The wording says Multiple for every mode that is not DAILY.
                                sbDisplayMessage.Append(ActiveSchedule.ScheduleName).Append(" is active schedule with mode is Multiple, ");
                                sbDisplayMessage.Append("Start Time ");
                                if (ActiveSchedule.StartTime.Hours < 10)
                                {
                                    sbDisplayMessage.Append("0" + ActiveSchedule.StartTime.Hours);
                                }
                                else
                                {
                                    sbDisplayMessage.Append(ActiveSchedule.StartTime.Hours);
                                }
                                sbDisplayMessage.Append(":");
                                if (ActiveSchedule.StartTime.Minutes < 10)
                                {
                                    sbDisplayMessage.Append("0" + ActiveSchedule.StartTime.Minutes);
                                }
                                else
                                {
                                    sbDisplayMessage.Append(ActiveSchedule.StartTime.Minutes);
                                }
                                sbDisplayMessage.Append(", End Time ");
                                if (ActiveSchedule.EndTime.Hours < 10)
                                {
                                    sbDisplayMessage.Append("0" + ActiveSchedule.EndTime.Hours);
                                }
                                else
                                {
                                    sbDisplayMessage.Append(ActiveSchedule.EndTime.Hours);
                                }
                                sbDisplayMessage.Append(":");
                                if (ActiveSchedule.EndTime.Minutes < 10)
                                {
                                    sbDisplayMessage.Append("0" + ActiveSchedule.EndTime.Minutes);
                                }
                                else
                                {
                                    sbDisplayMessage.Append(ActiveSchedule.EndTime.Minutes);
                                }
                                sbDisplayMessage.Append(", Interval is ");
                                // Only the hour and minute parts of the interval are shown, so a
                                // day part is not displayed. An interval of 1 hour 30 minutes
                                // shows as "01:30".
                                if (ActiveSchedule.PollInterval.Hours < 10)
                                {
                                    sbDisplayMessage.Append("0" + ActiveSchedule.PollInterval.Hours);
                                }
                                else
                                {
                                    sbDisplayMessage.Append(ActiveSchedule.PollInterval.Hours);
                                }
                                sbDisplayMessage.Append(":");
                                if (ActiveSchedule.PollInterval.Minutes < 10)
                                {
                                    sbDisplayMessage.Append("0" + ActiveSchedule.PollInterval.Minutes);
                                }
                                else
                                {
                                    sbDisplayMessage.Append(ActiveSchedule.PollInterval.Minutes);
                                }                                
                            }
                            AddStatusToScreen(sbDisplayMessage.ToString(), Color.Green);
                            AddStatusToScreen("Retrieving " + ActiveSchedule.ScheduleName + ": migration templates from database");

                            DataSet dsMigrationTemplate = null;
                            // One template query per schedule, keyed by that schedule's
                            // MigrationTemplateId.
                            oGenericResponse = UserMigrationTemplate.GetMigrationTemplate(ActiveSchedule.MigrationTemplateId);
                            // The first table must have at least one row. Otherwise the schedule
                            // is reported as failed and gets no task.
                            if (oGenericResponse.ResponseStatus == true && oGenericResponse.ResponseDataset != null && oGenericResponse.ResponseDataset.Tables[0].Rows.Count > 0)
                            {
                                dsMigrationTemplate = oGenericResponse.ResponseDataset;
                                // ExecuteSchedule reads all of its migration settings from this
                                // object, so it must be set before the task starts.
                                ActiveSchedule.MigrationTemplateDetails = new MigrationTemplate(dsMigrationTemplate);

                                AddStatusToScreen("Retrieved " + ActiveSchedule.ScheduleName + ": migration templates from database", Color.Green);
                                // ActiveSchedule is declared inside the foreach loop, so each
                                // lambda captures its own schedule. LongRunning gives each loop a
                                // dedicated thread, which suits the long Thread.Sleep calls it
                                // makes.
                                Task.Factory.StartNew(() => { ProcessSchedule(ActiveSchedule, cancelToken); },
                                                                                        cancelToken,
                                                                                        TaskCreationOptions.LongRunning,
                                                                                        TaskScheduler.Current);
                                blnStartUserMigrationSchedule = true;
                            }
                            else
                            {
                                // Logged and skipped. The remaining rows are still processed.
                                AddStatusToScreen("Failed retrieve " + ActiveSchedule.ScheduleName + ": migration schedule from database", Color.Red);
                            }
                        }
                    }
                }
                else
                {
                    AddStatusToScreen("Failed retrieve active user migration schedule from database", Color.Red);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("MainScreen.cs", "StartUserMigrationSchedule", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                // An exception part way through the rows leaves the tasks that already started
                // running. The method returns true if any of them started.
                AddStatusToScreen("Failed to start", Color.Red);
            }
            return blnStartUserMigrationSchedule;
        }
  
        /// <summary>
        /// Loops until its token is cancelled or an exception escapes. Each pass works out the next
        /// run time, sleeps until then, and then calls ExecuteSchedule. Cancellation is checked
        /// only before and after the sleep, so Stop takes effect once the thread wakes.
        /// </summary>
        private void ProcessSchedule(Schedule ActiveScheduleToProcess, CancellationToken cancelToken)
        {
            try
            {
                // Start and end times are fixed to the date on which the task started. Later
                // passes move them forward one day at a time.
                DateTime dtBeginTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, ActiveScheduleToProcess.StartTime.Hours, ActiveScheduleToProcess.StartTime.Minutes, 0);
                DateTime dtNextStartTime = dtBeginTime;
                // Only the non-daily branch reads the end time.
                DateTime dtEndTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, ActiveScheduleToProcess.EndTime.Hours, ActiveScheduleToProcess.EndTime.Minutes, 0);
                while (true)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                    if (ActiveScheduleToProcess.Mode == Schedule.MODE.DAILY)
                    {
                        // A start time already passed today is pushed to the same time tomorrow,
                        // and the pass repeats. For example, a 02:00 schedule started at 10:00
                        // waits for 02:00 the next day. After each run, the time has passed again,
                        // so it moves forward another day.
                        if (dtNextStartTime < DateTime.Now)
                        {
                            dtNextStartTime = dtNextStartTime.AddDays(1);
                            AddStatusToScreen("Next schedule execution time for " + ActiveScheduleToProcess.ScheduleName + " migration schedule is " + dtNextStartTime.ToString("dd/MMM/yyyy HH:mm:ss"), Color.Blue);
                            continue;
                        }
                        else if(dtNextStartTime >= DateTime.Now)
                        {
                            // One day is 86,400,000 ms, which fits in Int32. The sleep is not
                            // interrupted by cancellation.
                            Thread.Sleep(Convert.ToInt32((dtNextStartTime - DateTime.Now).TotalMilliseconds));
                        } 
                        
                    }
                    else
                    {
                        // A future next time means sleep until then. A past one means run now.
                        if (dtNextStartTime > DateTime.Now)
                        {
                            AddStatusToScreen("Next schedule execution time for " + ActiveScheduleToProcess.ScheduleName + " migration schedule is " + dtNextStartTime.ToString("dd/MMM/yyyy HH:mm:ss"), Color.Blue);
                            Thread.Sleep(Convert.ToInt32((dtNextStartTime - DateTime.Now).TotalMilliseconds));
                        }
                        else
                        {
                            // Runs immediately. For example, with start 09:00, end 18:00 and
                            // interval 2:00, a task started at 10:15 runs at once and then plans
                            // 12:15, 14:15 and 16:15.
                            dtNextStartTime = DateTime.Now;
                            AddStatusToScreen("Next schedule execution time " + ActiveScheduleToProcess.ScheduleName + " migration schedule is " + dtNextStartTime.ToString("dd/MMM/yyyy HH:mm:ss"), Color.Blue);
                        }

                        // Still inside today's window, so the next slot is planned before this run
                        // executes.
                        if (dtNextStartTime <= dtEndTime)
                        {
                            // The minute and hour parts of the interval are added, and any day
                            // part is ignored. A zero interval leaves the time unchanged, so runs
                            // repeat back to back until the end time.
                            dtNextStartTime = dtNextStartTime.AddMinutes(ActiveScheduleToProcess.PollInterval.Minutes);
                            dtNextStartTime = dtNextStartTime.AddHours(ActiveScheduleToProcess.PollInterval.Hours);
                            // In the example, 16:15 plus 2:00 is 18:15, which is past 18:00. The
                            // window moves to tomorrow and the next run is 09:00, while the 16:15
                            // run still executes below.
                            if (dtNextStartTime > dtEndTime)
                            {
                                dtBeginTime = dtBeginTime.AddDays(1);
                                dtEndTime = dtEndTime.AddDays(1);
                                dtNextStartTime = dtBeginTime;
                            }
                        }
                        else if (dtNextStartTime > dtEndTime)
                        {
                            // Reached when the current time is already past the end, for example
                            // when a task starts at 19:00 for a 09:00 to 18:00 window. The window
                            // moves to tomorrow, and the continue skips a run tonight.
                            dtBeginTime = dtBeginTime.AddDays(1);
                            dtEndTime = dtEndTime.AddDays(1);
                            dtNextStartTime = dtBeginTime;
                            continue;
                        }
                    }
                    // Checked again after waking so that a Stop pressed during the sleep skips the
                    // run.
                    if (cancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // Runs synchronously on this schedule's thread, so a long run pushes back this
                    // schedule's following passes but not other schedules.
                    ExecuteSchedule(ActiveScheduleToProcess);
                }
            }
            catch (Exception ex)
            {
                // An exception here ends this schedule's loop for good. ExecuteSchedule catches
                // its own exceptions, so these come from the scheduling steps in this method.
                ErrorLog.WriteLog("MainScreen.cs", "StartUserMigrationSchedule", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            try
            {
                // Only sets the token. Schedule threads that are asleep finish their sleep before
                // they see it.
                cancelTokenSrc.Cancel();
                btnStart.Enabled = true;
                btnStop.Enabled = false;
            }
            catch
            {
                // Shown in black because the one-argument overload is used.
                AddStatusToScreen("Error while stopping");
            }
        }

        private void MainScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The dialog defaults to No, so pressing Enter keeps the window open.
            // DefaultDesktopOnly shows it on the default desktop.
            if (MessageBox.Show("Are you sure you want to shut down " + this.Text + " ?", "ShutDown Alert", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly).Equals(DialogResult.No))
            {
                // Cancelling the close keeps the window and all background tasks running.
                e.Cancel = true;
            }
            else
            {
                // Disposed only when closing goes ahead.
                if (this.smtpClient != null)
                {
                    this.smtpClient.Dispose();
                }
            }
        }

        #region"Common routines"

        /// <summary>
        /// To add string in list and message box
        /// </summary>
        /// <param name="statusString">Status</param>
        private void AddStatusToScreen(string statusString)
        {
            // Black is used for neutral progress lines.
            AddStatusToScreen(statusString, Color.Black);
        }

        /// <summary>
        /// To add string in list and message box
        /// </summary>
        /// <param name="statusString">Status</param>
        private void AddStatusToScreen(string statusString, Color oColor)
        {
            // The item is only built here and never added to the control, so any thread may call
            // this method. ProcessUIMessages adds it on the UI thread.
            ListViewItem lvi = new System.Windows.Forms.ListViewItem();
            // The timestamp is taken when the line is queued, not when it is shown, and uses the
            // current culture's default date format.
            lvi.Text = DateTime.Now.ToString() + " : " + statusString;
            lvi.ForeColor = oColor;
            Common.UIMessageQueue.Enqueue(lvi);
        }

        /// <summary>
        /// Runs forever on its own long-running thread and never checks a token. It moves queued
        /// lines onto lv_StatusBox one at a time.
        /// </summary>
        public void ProcessUIMessages()
        {
            try
            {
                ListViewItem dequeuedItem;
                // Gives the window time to create its handle before the first read.
                Thread.Sleep(1000);
                while (true)
                {
                    // While the queue has items, it dequeues one per pass with no delay. It sleeps
                    // one second only when the queue is empty.
                    if (Common.UIMessageQueue.TryDequeue(out dequeuedItem))
                    {
                        // Without a handle, Invoke cannot run, so the dequeued item is dropped.
                        if (this.IsHandleCreated)
                        {
                            // Invoke blocks this thread until the UI thread has added the item, so
                            // lines appear in queue order.
                            lv_StatusBox.Invoke(new Action(() =>
                            {
                                // Newest lines go on top.
                                lv_StatusBox.Items.Insert(0, dequeuedItem);
                                // Keeps at most 100 lines. The 101st insert makes the count 101,
                                // and removing index 100 drops the oldest line.
                                if (lv_StatusBox.Items.Count > 100)
                                {
                                    lv_StatusBox.Items.RemoveAt(100);
                                }
                            }));
                        }
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop, after which no further status lines reach the
                // screen.
                ErrorLog.WriteLog("MainScreen.cs", "ProcessUIMessages", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
            }
        }

        /// <summary>
        /// Runs one migration for a schedule. It clears the staging data, migrates per manager IP,
        /// and then runs the main bulk migration. On success it builds and emails a report, and on
        /// failure it inspects the returned tables to choose a message. All exceptions are caught,
        /// so the schedule's loop keeps going.
        /// </summary>
        private void ExecuteSchedule(Schedule ActiveScheduleToExecute)
        {
            try
            {
                // Passed to SendReport as the time shown in the report subject.
                DateTime dtCurrentDateTime = DateTime.Now;                
                AddStatusToScreen("Migration process started for " + ActiveScheduleToExecute.ScheduleName, Color.Black);
                // One id ties this run's migrate calls, the error-log lookup and the name of the
                // CSV attachment together. The six fractional-second digits make the id unlikely
                // to repeat.
                string strTransactionId = "MIGEXE_" + DateTime.Now.ToString("ddMMyyyyHHmmssffffff");
                string strCategoryID = string.Empty;
                // The quoted slashes stay as slashes whatever the culture's date separator is.
                string by = DateTime.Now.ToString("MM'/'dd'/'yyyy HH:mm:ss");
                // Truncate the table
                MigrateODINUsers.TruncateBulkMigratedUserData(GenericConfigManager.WEBADMIN_CONN_STRING);

                // Joins the category ids with commas. For example, ids 3 and 7 give "3,7,", and
                // the trailing comma is removed below to leave "3,7".
                for (int j = 0; j < ActiveScheduleToExecute.MigrationTemplateDetails.CategoryIdList.Count; j++)
                {
                    strCategoryID = strCategoryID + Convert.ToString(ActiveScheduleToExecute.MigrationTemplateDetails.CategoryIdList[j]) + ",";
                }
                // An empty category list makes this Substring(0, -1), which throws. The catch
                // below then reports the run as failed.
                strCategoryID = strCategoryID.Substring(0, strCategoryID.Length - 1);


                char cAPPEND_MANAGER_IP = 'N';

                for (int i = 0; i < ActiveScheduleToExecute.MigrationTemplateDetails.ManagerIPList.Count; i++)
                {

                    // The first manager IP in the list gets 'Y' and every later one gets 'N'.
                    if (i == 0)
                    {
                        cAPPEND_MANAGER_IP = 'Y';
                    }
                    else
                    {
                        cAPPEND_MANAGER_IP = 'N';
                    }
                    string strUPDATE_ACTION = "MIGEXE";
                    // One call per manager IP, all sharing the same transaction id and category
                    // list.
                    MigrateODINUsers.MigrateSelected(GenericConfigManager.WEBADMIN_CONN_STRING, ActiveScheduleToExecute.MigrationTemplateDetails.ManagerIPList[i], cAPPEND_MANAGER_IP, strUPDATE_ACTION, strCategoryID, strTransactionId, 'N');
                }

                // Boolean template settings are passed as 'Y' or 'N'. The manager-shift password
                // flag is 'Y' only when OverwriteManagerIP is also on.
                GenericResponse oGenericResponse = MigrateODINUsers.MigrateSelectedUserList(GenericConfigManager.WEBADMIN_CONN_STRING,
                                                                                                                                                    "ALL",
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.ManagerIPToString(),
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.CategoryIdToString(),
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.OverwriteManagerIP?'Y':'N',
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.OverwriteMemberId?'Y':'N',
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.GeneratePTN?'Y':'N',
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.SendPassword ? 'Y' : 'N',
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.OverwriteManagerIP && ActiveScheduleToExecute.MigrationTemplateDetails.ManagerShiftSendPassword ? 'Y' : 'N',                                                                                                                                                    
                                                                                                                                                    "MIGEXE",
                                                                                                                                                    strTransactionId,
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.MigrateMapping?'Y':'N',
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.PAN ? 'Y' : 'N',
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.Mobile ? 'Y' : 'N',
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.Mail ? 'Y' : 'N',
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.GeneralSettingsTemplateId.ToString(),
                                                                                                                                                    ActiveScheduleToExecute.MigrationTemplateDetails.GroupSnyc ? 'Y' : 'N',
                                                                                                                                                    by,
                                                                                                                                                    ActiveScheduleToExecute.ScheduleId,
                                                                                                                                                    'N'
                                                                                                                                                    );

                if (oGenericResponse.ResponseStatus == true)
                {
                    // Get data to be emailed

                    GenericResponse oData = MigrateODINUsers.GetManagerDetails(GenericConfigManager.WEBADMIN_CONN_STRING,
                                                                                                ActiveScheduleToExecute.MigrationTemplateDetails.ManagerIPToString(),
                                                                                                strCategoryID);
                    // If the manager details cannot be fetched, no report is sent and no status
                    // line is written.
                    if (oData.ResponseStatus == true)
                    {                        
                        AddStatusToScreen("Migration done successfully.\n Generating reports", Color.Green);
                        DataTable oReportData = (DataTable)oData.ResponseObject;
                        // Removes the eighth column (index 7) so it does not appear in the emailed
                        // table. A table with fewer than eight columns throws here.
                        oReportData.Columns.RemoveAt(7);

                        // Get Log

                        GenericResponse oLog = MigrateODINUsers.GetMigrationErrorLog(GenericConfigManager.WEBADMIN_CONN_STRING,
                                                                                                    string.Empty,
                                                                                                    strTransactionId);
                        DataTable oErrorLog = null;
                        // A failed log query leaves oErrorLog null, which SendReport treats as
                        // having no attachment.
                        if (oLog.ResponseStatus)
                        {
                            oErrorLog = (DataTable)oLog.ResponseObject;
                        }

                        // Send an email

                        if (SendReport(oReportData, oErrorLog, strTransactionId, dtCurrentDateTime, ActiveScheduleToExecute.MigrationTemplateDetails.EmailLogTo , ActiveScheduleToExecute.ScheduleName))
                            AddStatusToScreen("Reports generated successfully for " + ActiveScheduleToExecute.ScheduleName, Color.Green);
                        else
                            AddStatusToScreen("Failed to generate reports for " + ActiveScheduleToExecute.ScheduleName, Color.Red);
                        AddStatusToScreen("Migration process completed for " + ActiveScheduleToExecute.ScheduleName, Color.Black);
                    }
                }
                else
                {
                    // A second table with rows is checked first. Failure is reported only when its
                    // nCount is 0, and any other nCount value logs nothing.
                    if (oGenericResponse.ResponseDataset.Tables.Count > 1 && oGenericResponse.ResponseDataset.Tables[1].Rows.Count > 0)
                    {
                        if (Convert.ToInt32(oGenericResponse.ResponseDataset.Tables[1].Rows[0]["nCount"]) == 0)
                        {
                            AddStatusToScreen("Migration process failed for" + ActiveScheduleToExecute.ScheduleName, Color.Red);
                            ErrorLog.WriteLog("MainScreen.cs", "ExecuteSchedule", "1.Migration process failed for" + ActiveScheduleToExecute.ScheduleName);
                        }
                    }
                    else if (oGenericResponse.ResponseDataset != null && oGenericResponse.ResponseDataset.Tables[0].Rows.Count > 0)
                    {
                        AddStatusToScreen("Migration process failed for" + ActiveScheduleToExecute.ScheduleName, Color.Red);
                        ErrorLog.WriteLog("MainScreen.cs", "ExecuteSchedule", "2.Migration process failed for" + ActiveScheduleToExecute.ScheduleName);
                    }
                    else
                    {
                        // Reached when the first table is empty, which is reported as there being
                        // nothing to migrate rather than as a failure.
                        AddStatusToScreen("No modified users available to migrate " + ActiveScheduleToExecute.ScheduleName, Color.Black);
                        ErrorLog.WriteLog("MainScreen.cs", "ExecuteSchedule", "No modified users available to Migrate " + ActiveScheduleToExecute.ScheduleName);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("MainScreen.cs", "ExecuteSchedule", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                // Covers exceptions from any step above, including the category join and the
                // column removal.
                AddStatusToScreen("Migration process failed for " + ActiveScheduleToExecute.ScheduleName , Color.Red);
            }
        }

        /// <summary>
        /// Returns true only when the mail was accepted: Chilkat's SendEmail returned true, or
        /// SmtpClient.Send returned without throwing. When the error log has rows, both paths write
        /// it to MigrationLogs\&lt;TransactionId&gt;.csv and attach that file. The HTML body comes
        /// from MailBody.
        /// </summary>
        private bool SendReport(DataTable dtReports, DataTable dtErrorLog, string TransactionId, DateTime ScheduleStartTime, string strToAddr , string ScheduleName)
        {
            bool blnReturnVal = false;
            // 0 selects Chilkat and any other number selects System.Net.Mail. A missing setting
            // converts to 0. A non-numeric value throws here, outside the try blocks, and
            // ExecuteSchedule's catch handles it.
            int iEmailSendingMethod = Convert.ToInt32(ConfigurationManager.AppSettings["EmailSendMethod"]);
            ErrorLog.WriteLog("MainScreen.cs", "Chilkat SendReport start", "To :" + strToAddr);
            if (iEmailSendingMethod == 0)
            {
                Chilkat.MailMan oMailMan = null;
                try
                {
                    oMailMan = new Chilkat.MailMan();
                    bool success;
                    // A failed unlock is only logged, and sending still goes ahead.
                    success = oMailMan.UnlockComponent("CHILKAT_UNLOCK_CODE");
                    if (success != true)
                    {
                        ErrorLog.WriteLog("InitialiseChilkat", "SendMailToUser", "Chilkat Logs: License is invalid");
                    }

                    // Set properties.
                    oMailMan.SmtpHost = GenericConfigManager.SMTP_SERVER_IPADDR;
                    oMailMan.SmtpPort = GenericConfigManager.SMTP_SERVER_PORT;
                    // SSL is off only when the flag equals "false" in any letter case. Any other
                    // value turns it on.
                    if (GenericConfigManager.SMTP_SSL_FLAG.ToLower() == "false".ToLower())
                        oMailMan.SmtpSsl = false;
                    else
                        oMailMan.SmtpSsl = true;
                    oMailMan.SmtpUsername = GenericConfigManager.SMTP_SERVER_USENAME;
                    oMailMan.SmtpPassword = GenericConfigManager.SMTP_SERVER_PASSWORD;
                    oMailMan.SmtpAuthMethod = "LOGIN Or PLAIN Or  CRAM-MD5 Or NTLM";
                    // Port 587 turns on STARTTLS. Other ports rely on the SmtpSsl setting alone.
                    if (oMailMan.SmtpPort == 587)
                    {
                        oMailMan.StartTLS = true;
                    }

                    Chilkat.Email oEmail;
                    oEmail = new Chilkat.Email();
                    // The folder is created on first use under the application's startup path.
                    string strPath = Application.StartupPath + "\\MigrationLogs";
                    try
                    {
                        if (!Directory.Exists(strPath))
                        {
                            Directory.CreateDirectory(strPath);
                        }
                        if (strPath.EndsWith(@"\") == false)
                        {
                            strPath = strPath + "\\";
                        }
                        bool blnAttachment = false;
                        string strErrorFile = strPath + TransactionId + ".csv";
                        // The CSV is written only when the log has rows, so an empty or missing
                        // log sends the mail without an attachment.
                        if (dtErrorLog != null && dtErrorLog.Rows.Count > 0)
                        {
                            blnAttachment = true;
                            StreamWriter sw = File.CreateText(strErrorFile);
                            string[] strColumns = new string[dtErrorLog.Columns.Count];

                            for (int i = 0; i < dtErrorLog.Columns.Count; i++)
                            {
                                strColumns[i] = dtErrorLog.Columns[i].ColumnName;
                                // Header names and cell values both pass through GetWriteableValue
                                // before being joined with commas.
                                strColumns[i] = GenericMethods.GetWriteableValue(strColumns[i]);
                            }
                            sw.WriteLine(String.Join(",", strColumns));

                            for (int i = 0; i < dtErrorLog.Rows.Count; i++)
                            {
                                string[] loginfo = new string[dtErrorLog.Columns.Count];
                                for (int j = 0; j < dtErrorLog.Columns.Count; j++)
                                {
                                    object strText = dtErrorLog.Rows[i][j];
                                    loginfo[j] = GenericMethods.GetWriteableValue(strText);
                                }
                                sw.WriteLine(String.Join(",", loginfo));
                            }
                            // The writer is closed before the file is attached so that its
                            // contents are flushed.
                            sw.Close();
                        }

                        string strFrom = GenericConfigManager.SMTP_RESETPASSMAIL_FROM;
                        string strSubject = "User Migration Report For Scheduler " + ScheduleName + " " + ScheduleStartTime.ToString("dd/MMM/yyyy HH:mm");
                        string strBody = MailBody(dtReports, ScheduleStartTime);
                        oEmail.Subject = strSubject;
                        oEmail.SetHtmlBody(strBody);
                        oEmail.From = strFrom;
                        // The recipient address is also used as its display name.
                        oEmail.AddTo(strToAddr, strToAddr);

                        if (blnAttachment)
                        {
                            oEmail.AddFileAttachment(strErrorFile);
                        }
                        ErrorLog.WriteLog("ServiceMethods.cs", "Chilkat SendMailToUser", "From :" + strFrom + "," + strToAddr + "," + oMailMan.SmtpHost + "," + oMailMan.SmtpPort + "," + oMailMan.SmtpUsername);
                        if (oMailMan.SendEmail(oEmail))
                        {
                            blnReturnVal = true;
                            ErrorLog.WriteLog("EMAIL SMTP", "SendMailToUser", "Chilkat Logs: Mail sent successfully");
                        }
                        else
                        {
                            // LastErrorText holds Chilkat's own reason for the failure.
                            ErrorLog.WriteLog("EMAIL SMTP", "SendMailToUser", "Chilkat Logs: " + oMailMan.LastErrorText);
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.WriteLog("MailerService", "SendReport Chilkat", ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.WriteLog("MailerService", "SendReport Exception", ex.ToString());
                }
            }
            else
            {
                SmtpClient oSmtpClient = null;

                try
                {
                    oSmtpClient = new SmtpClient();
                    oSmtpClient.Host = GenericConfigManager.SMTP_SERVER_IPADDR;
                    oSmtpClient.Port = GenericConfigManager.SMTP_SERVER_PORT;
                    if (GenericConfigManager.SMTP_SSL_FLAG.ToLower() == "false".ToLower())
                        oSmtpClient.EnableSsl = false;
                    else
                        oSmtpClient.EnableSsl = true;
                    // "N" sends directly over the network. Any other value hands the message to
                    // the IIS pickup directory.
                    if (GenericConfigManager.SMTP_DELIVERY_IIS_STATUS == "N")
                        oSmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    else
                        oSmtpClient.DeliveryMethod = SmtpDeliveryMethod.PickupDirectoryFromIis;
                    oSmtpClient.UseDefaultCredentials = false;
                    // 60,000 ms, which is one minute per send.
                    oSmtpClient.Timeout = 60000;
                    oSmtpClient.Credentials = new NetworkCredential(GenericConfigManager.SMTP_SERVER_USENAME, GenericConfigManager.SMTP_SERVER_PASSWORD);
                    string strPath = Application.StartupPath + "\\MigrationLogs";
                    try
                    {
                        if (!Directory.Exists(strPath))
                        {
                            Directory.CreateDirectory(strPath);
                        }
                        if (strPath.EndsWith(@"\") == false)
                        {
                            strPath = strPath + "\\";
                        }
                        bool blnAttachment = false;
                        // Same file name and CSV layout as the Chilkat path.
                        string strErrorFile = strPath + TransactionId + ".csv";
                        if (dtErrorLog != null && dtErrorLog.Rows.Count > 0)
                        {
                            blnAttachment = true;
                            StreamWriter sw = File.CreateText(strErrorFile);
                            string[] strColumns = new string[dtErrorLog.Columns.Count];

                            for (int i = 0; i < dtErrorLog.Columns.Count; i++)
                            {
                                strColumns[i] = dtErrorLog.Columns[i].ColumnName;
                                strColumns[i] = GenericMethods.GetWriteableValue(strColumns[i]);
                            }
                            sw.WriteLine(String.Join(",", strColumns));

                            for (int i = 0; i < dtErrorLog.Rows.Count; i++)
                            {
                                string[] loginfo = new string[dtErrorLog.Columns.Count];
                                for (int j = 0; j < dtErrorLog.Columns.Count; j++)
                                {
                                    object strText = dtErrorLog.Rows[i][j];
                                    loginfo[j] = GenericMethods.GetWriteableValue(strText);
                                }
                                sw.WriteLine(String.Join(",", loginfo));
                            }
                            sw.Close();
                        }

                        string strFrom = GenericConfigManager.SMTP_RESETPASSMAIL_FROM;
                        string strSubject = "User Migration Report For Scheduler " + ScheduleName + " " + ScheduleStartTime.ToString("dd/MMM/yyyy HH:mm");
                        string strBody = MailBody(dtReports, ScheduleStartTime);
                        MailMessage oMailMessage = new MailMessage();
                        oMailMessage.From = new MailAddress(strFrom);
                        oMailMessage.IsBodyHtml = true;
                        oMailMessage.Body = strBody;
                        oMailMessage.Subject = strSubject;
                        oMailMessage.To.Add(new MailAddress(strToAddr));
                        oMailMessage.Priority = MailPriority.High;
                        if (blnAttachment)
                        {
                            System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(strErrorFile);
                            oMailMessage.Attachments.Add(attachment);
                        }
                        // Send throws on failure, so the return flag is set only when it
                        // completes.
                        oSmtpClient.Send(oMailMessage);
                        blnReturnVal = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.WriteLog("MainScreen.cs", "SendReport SMTP Error", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.WriteLog("MainScreen.cs", "SendReport", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }
                finally
                {
                    // Runs on both success and failure, so the client is disposed on every path
                    // through this branch.
                    if (oSmtpClient != null)
                    {
                        oSmtpClient.Dispose();
                    }
                }
            }
            return blnReturnVal;
        }

        /// <summary>
        /// Builds an HTML table with a bold header row of column names and one row per data row,
        /// with each cell's value appended as text. If a template is loaded, the table is placed
        /// inside it.
        /// </summary>
        private string MailBody(DataTable dtReports, DateTime ScheduleStartTime)
        {
            StringBuilder sbMailBody = new StringBuilder();
            sbMailBody.Append("<div><br><table border='3' bordercolor='black' cellspacing='0'>");
            sbMailBody.Append("<tr>");
            for (int i = 0; i < dtReports.Columns.Count; i++)
            {
                sbMailBody.Append("<td><b>").Append(dtReports.Columns[i].ColumnName).Append("</b></td>");
            }
            sbMailBody.Append("</tr>");
            for (int i = 0; i < dtReports.Rows.Count; i++)
            {
                sbMailBody.Append("<tr>");
                for (int j = 0; j < dtReports.Columns.Count; j++)
                {
                    sbMailBody.Append("<td>").Append(dtReports.Rows[i][j]).Append("</td>");
                }
                sbMailBody.Append("</tr>");
            }
            sbMailBody.Append("</table><div>");
            string strContent;

            // An empty template, for example after GetTemplate failed, sends the table on its own.
            if (strEmailTemplate.Length > 0)
            {
                strContent = strEmailTemplate.Replace("%%=MESSAGE=%%", sbMailBody.ToString());
            }
            else
            {
                strContent = sbMailBody.ToString();
            }
            return strContent;
        }

        /// <summary>
        /// Reads EmailTemplate\EMAIL.htm under the startup path into strEmailTemplate. Any failure
        /// is logged and the field is set to empty, so MailBody falls back to the bare table.
        /// </summary>
        private string GetTemplate()
        {
            StreamReader oTemplate = null;
            try
            {
                oTemplate = new StreamReader(Application.StartupPath + @"\EmailTemplate\EMAIL.htm");
                strEmailTemplate = oTemplate.ReadToEnd();
                oTemplate.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("MainScreen.cs", "GetTemplate", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                strEmailTemplate = string.Empty;
            }
            finally
            {
                // Runs on the failure path as well, so a reader opened before an exception is
                // still disposed.
                if (oTemplate != null)
                {
                    oTemplate.Dispose();
                }

            }
            return strEmailTemplate;
        }
        #endregion        
    }
}

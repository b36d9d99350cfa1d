/*
 * Runs the real main window on its own STA thread under Application.Run, while the test thread
 * drives it through Invoke and reads the destination mailbox back over Exchange Web Services. The
 * report grid's CellValueChanged handler turns each cell change into a "column=value" string on a
 * blocking queue. WaitStatus drains that queue until a given Status arrives, so steps stay in
 * order without sleeping. A one-shot hook can run on the UI thread at the first count of 1, which
 * lets a test press Stop mid-run. The constructor returns only once the form is shown. Dispose
 * closes the form on its own thread, joins that thread and then disposes the mailboxes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Office365ExpressMigrator.Classes;
using Office365ExpressMigrator.Model;
using Office365ExpressMigrator.View;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Choosing what to migrate, migrating, stopping and resuming, from the main window running on
    /// its own UI thread: Alice's mailbox is migrated to Bob's, the report grid follows the run,
    /// and the destination is read back.
    /// </summary>
    public sealed class MigrateTests : IDisposable
    {
        /// <summary>
        /// Start must show this exact text, and only this alert, in the theory that signs in both
        /// ways.
        /// </summary>
        private const string Demo = "This is the demo version: of each mailbox it migrates at most 25 mails and 25 items of each other kind (contacts, calendar items, tasks).";
        /// <summary>
        /// Disposed last in Dispose, after the UI thread has ended; its Temp directory holds the
        /// pairs CSV.
        /// </summary>
        private readonly Mailboxes m_boxes = new Mailboxes();
        private readonly Thread m_ui;
        /// <summary>
        /// Assigned on the UI thread before Shown fires; the test thread reads it only after the
        /// constructor's wait, so it is never null there.
        /// </summary>
        private MainForm m_form;
        /// <summary>Each change of the report's Status and count cells, as "column=value".</summary>
        private readonly BlockingCollection<string> m_changes = new BlockingCollection<string>();
        /// <summary>Runs on the UI thread at the first change of a count cell.</summary>
        private Action m_onFirstCount;

        /// <summary>
        /// Blocks until the form is shown, because Invoke needs the form's window handle and would
        /// fail earlier.
        /// </summary>
        public MigrateTests()
        {
            using (ManualResetEventSlim shown = new ManualResetEventSlim())
            {
                m_ui = new Thread(() =>
                {
                    // Mono's WinForms posts every BackgroundWorker completion to one control, made on
                    // the first thread that used WinForms; point it at this test's UI thread.
                    Control invoker = new Control();
                    invoker.CreateControl();
                    // GetField returns null where the runtime has no such static field, and the
                    // null-conditional then skips the assignment instead of throwing.
                    typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, invoker);
                    m_form = new MainForm("Office365", "Office365");
                    m_form.Shown += delegate { shown.Set(); };
                    DataGridView grid = m_form.m_objExportReport.dataGrdVwExportReport;
                    grid.CellValueChanged += (s, e) =>
                    {
                        string column = grid.Columns[e.ColumnIndex].Name;
                        // 1.Equals matches only a boxed int equal to 1, so a string "1" would not
                        // fire the hook; only the Mails and Contacts columns can trigger it.
                        if ((column == "Mails" || column == "Contacts") && 1.Equals(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value))
                        {
                            // The hook is taken and cleared before it is called, so it runs once
                            // even if the Stop it presses changes further cells re-entrantly on
                            // the same thread.
                            Action first = m_onFirstCount;
                            m_onFirstCount = null;
                            first?.Invoke();
                        }
                        // Runs after the hook, so changes caused by the hook's own clicks are
                        // queued before the count change that triggered it.
                        m_changes.Add(column + "=" + grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
                    };
                    // Blocks this thread until the form closes, which happens in Dispose.
                    Application.Run(m_form);
                });
                // WinForms controls need a single-threaded apartment, and this must be set before
                // Start.
                m_ui.SetApartmentState(ApartmentState.STA);
                m_ui.Start();
                shown.Wait();
            }
        }

        public void Dispose()
        {
            // Close must run on the UI thread; Invoke blocks until it has, after which
            // Application.Run returns and the thread can be joined.
            m_form.Invoke(new MethodInvoker(m_form.Close));
            m_ui.Join();
            m_boxes.Dispose();
        }

        /// <summary>
        /// Runs the delegate on the UI thread and waits for it; exceptions, including failed
        /// asserts inside, come back to the caller. Callers with nothing to return pass a lambda
        /// that returns 0.
        /// </summary>
        private T OnUI<T>(Func<T> p_func)
        {
            return (T)m_form.Invoke(p_func);
        }

        /// <summary>
        /// Chooses the pair Alice to Bob: with impersonation, the admin signs in on both sides and
        /// ticks Alice with Bob as destination; without, a CSV file gives the pair with passwords.
        /// </summary>
        private void ChoosePair(bool p_impersonation)
        {
            Office365SourceView view = m_form.m_objSourceView;
            OnUI(() =>
            {
                if (p_impersonation)
                {
                    view.TxtBoxSourceEmail.Text = view.TxtBoxTargetEmail.Text = Mailboxes.Admin;
                    view.TxtBoxSourcePass.Text = view.TxtBoxTargetPass.Text = Mailboxes.AdminPassword;
                    // Signs in with true and then false, and expects Alerts.Capture to have
                    // recorded no alert for either.
                    Assert.Empty(Alerts.Capture(() => { view.SignIn(true); view.SignIn(false); }));
                }
                else
                {
                    view.RdBtnWithoutImp.Checked = true;
                    string csv = Path.Combine(m_boxes.Temp, "pairs.csv");
                    // The header names the CSV columns the loader reads; the second line holds the
                    // one source and destination pair with both passwords.
                    File.WriteAllLines(csv, new[] { "Source Office365 ID,Source Office365 Password,Destination Office365 ID,Destination Office365 Password",
                        Mailboxes.Alice + "," + Mailboxes.AlicePassword + "," + Mailboxes.Bob + "," + Mailboxes.BobPassword });
                    view.LoadCSVFile(csv);
                }
                // Single throws unless the source user appears exactly once in the user list; the
                // row is then ticked in Column1 and given the destination.
                DataGridViewRow row = view.dataGridUserList.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["SourceOffice365UserID"].Value == Mailboxes.Alice);
                row.Cells["Column1"].Value = true;
                row.Cells["DestinationOffice365UserID"].Value = Mailboxes.Bob;
                return 0;
            });
        }

        /// <summary>Presses Start and returns the alerts it showed.</summary>
        private List<string> Start()
        {
            // Runs inside OnUI because the click starts the run on the UI thread; the alerts come
            // back as a list.
            return OnUI(() => Alerts.Capture(() => m_form.BtnStart.PerformClick()));
        }

        /// <summary>Waits until the Status cell takes the value, and returns the changes until then.</summary>
        private List<string> WaitStatus(string p_status)
        {
            // Each taken change is removed from the queue, so a later WaitStatus sees only what
            // came after. For example, the queue "Mails=1", "Status=Completed" yields both entries
            // for "Completed".
            List<string> changes = new List<string>();
            string change;
            do
            {
                // Each change may take up to 60 seconds to arrive; on timeout, the failure message
                // lists the changes seen so far.
                Assert.True(m_changes.TryTake(out change, TimeSpan.FromSeconds(60)), "no " + p_status + " after " + string.Join(" ", changes));
                changes.Add(change);
            }
            while (change != "Status=" + p_status);
            return changes;
        }

        private object Cell(string p_column)
        {
            // Reads only row 0, since each test migrates a single pair.
            return OnUI(() => m_form.m_objExportReport.dataGrdVwExportReport.Rows[0].Cells[p_column].Value);
        }

        /// <summary>The items in a folder of Bob's mailbox below Alice's copied folders.</summary>
        private static IEnumerable<Item> Copied(string p_folder)
        {
            // The source's folders land in the destination under a folder named after the source
            // user; only the first 100 items are fetched.
            return Mailboxes.Bind(Mailboxes.Bob, "\\" + Mailboxes.Alice + "\\Top of Information Store\\" + p_folder).FindItems(new ItemView(100, 0));
        }

        /// <summary>The subjects in a folder of Bob's mailbox below Alice's copied folders, once the writer has saved the given number.</summary>
        private static List<string> Destination(string p_folder, int p_count)
        {
            // A folder not yet created raises InvalidOperationException, which counts here as an
            // empty folder, so polling can continue.
            Func<List<string>> subjects = () =>
            {
                try
                {
                    return Copied(p_folder).Select(i => i.Subject).OrderBy(s => s).ToList();
                }
                catch (InvalidOperationException)
                {
                    return new List<string>();
                }
            };
            // SpinUntil's result is ignored: after 60 seconds the list is returned as it stands,
            // and the caller's assert reports the shortfall. Subjects are sorted so comparisons do
            // not depend on server order.
            SpinWait.SpinUntil(() => subjects().Count >= p_count, TimeSpan.FromSeconds(60));
            return subjects();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void APairIsMigratedCountedAndReportedByFolder(bool p_impersonation)
        {
            // The samples give one mail, one contact and one distribution list (two Contacts
            // items), one appointment and one task.
            Mailboxes.FillSamples(Mailboxes.Alice);
            ChoosePair(p_impersonation);
            Assert.Equal(new[] { Demo }, Start());
            WaitStatus("Completed");

            // Cells hold boxed ints, so they are compared to boxed ints; Journals stays 0 because
            // the samples hold no journal entry.
            Assert.Equal(new object[] { 1, 2, 1, 1, 0 }, new[] { "Mails", "Contacts", "Calendars", "Tasks", "Journals" }.Select(Cell));
            Assert.Equal(Mailboxes.Bob, Cell("DestinationID"));
            Assert.Equal(100, Cell("Progress"));
            Assert.Equal(new[] { Mailboxes.MailSubject }, Destination("Inbox", 1));
            Assert.Equal(2, Destination("Contacts", 2).Count);
            // The distribution list must arrive as a ContactGroup that keeps its member's address.
            ContactGroup list = Copied("Contacts").OfType<ContactGroup>().Single();
            Assert.Equal(new[] { Mailboxes.ListMember }, list.Members.Select(m => m.AddressInformation.Address));
            Assert.Equal(new[] { Mailboxes.AppointmentSubject }, Destination("Calendar", 1));
            Assert.Equal(new[] { Mailboxes.TaskSubject }, Destination("Tasks", 1));
            // Start is enabled again once the run has completed.
            Assert.True(OnUI(() => m_form.BtnStart.Enabled));

            string reports = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "ExportReport");
            // Takes the newest report for the source user in the ExportReport folder beside the
            // program's assembly, since earlier runs may have left others there.
            string report = Directory.GetFiles(reports, Mailboxes.Alice + "_*.csv").OrderBy(File.GetLastWriteTimeUtc).Last();
            string[] lines = File.ReadAllLines(report);
            Assert.Equal("Folder Path, Folder Count, Export Count, Fail Count", lines[0]);
            // Each report row is the folder path followed by its folder count, export count and
            // fail count; Drafts is listed even though it is empty.
            string top = "\\\\" + Mailboxes.Alice + "\\Top of Information Store\\";
            foreach (string row in new[] { "Inbox,1,1,0", "Contacts,2,2,0", "Calendar,1,1,0", "Tasks,1,1,0", "Drafts,0,0,0" })
            {
                Assert.Contains(top + row, lines);
            }
        }

        [Fact]
        public void AFolderMappingRenamesOnlyTheMappedFolderOfAPath()
        {
            // No screen sets a folder mapping, so the run goes to the Manager as the main window hands it over.
            MailStore.CreateFolder(Mailboxes.Alice, MailStore.CreateFolder(Mailboxes.Alice, MailStore.FolderByPath(Mailboxes.Alice, "\\Inbox").Id, "Old", "IPF.Note").Id, "Older", "IPF.Note");
            Mailboxes.ImportMime(Mailboxes.Alice, "\\Inbox\\Old\\Older", Mailboxes.Mime(Mailboxes.Alice, Mailboxes.MailSubject, Mailboxes.MailSent));
            FilterOptions filter = new FilterOptions { IsMailSelected = true, IsFolderMapping = true };
            // The key is upper case while the folder is named "Old"; the expected
            // Inbox\Archive\Older shows the mapping matches regardless of case and renames only
            // that segment, keeping Older.
            filter.FolderMappingDic.Add("OLD", "Archive");
            // Admin credentials on both sides with impersonation; the DataTable gets the same two
            // column names the user grid uses.
            ExportThreadParams run = new ExportThreadParams(filter, new Office365Credentials(true, Mailboxes.Admin, Mailboxes.AdminPassword, Mailboxes.Admin, Mailboxes.AdminPassword)) { IsDemoVersion = true, objDataTable = new DataTable() };
            run.objDataTable.Columns.Add("SourceOffice365UserID");
            run.objDataTable.Columns.Add("DestinationOffice365UserID");
            run.objDataTable.Rows.Add(Mailboxes.Alice, Mailboxes.Bob);
            Manager manager = new Manager(m_form);
            // Without the grid, the Manager's completion event feeds the queue, so WaitStatus
            // still works.
            manager.eExportCompleted += (user, time) => m_changes.Add("Status=Completed");
            manager.StartExport(run);
            WaitStatus("Completed");
            Assert.Equal(new[] { Mailboxes.MailSubject }, Destination("Inbox\\Archive\\Older", 1));
        }

        [Fact]
        public void AStopDuringTheRunShowsStoppedAndResumeCompletesIt()
        {
            Mailboxes.FillSamples(Mailboxes.Alice);
            ChoosePair(true);
            // Stop at the first item written, and hold the reader until it has taken the stop.
            m_onFirstCount = () =>
            {
                m_form.BtnStop.PerformClick();
                object manager = Field(m_form, "m_objManager"), reader = Field(Field(manager, "m_objReaderMgr"), "m_objReader");
                Assert.True(SpinWait.SpinUntil(() => (bool)Field(reader, "m_IsStop"), TimeSpan.FromSeconds(30)));
            };
            Start();
            List<string> changes = WaitStatus("Stopped");
            // The run must not have completed before it stopped.
            Assert.DoesNotContain("Status=Completed", changes);
            // After a stop only Resume is enabled; Start and Stop stay disabled.
            Assert.True(OnUI(() => m_form.BtnResume.Enabled && !m_form.BtnStop.Enabled && !m_form.BtnStart.Enabled));

            OnUI(() => { m_form.BtnResume.PerformClick(); return 0; });
            WaitStatus("Completed");
            // After resuming, the counts equal a full run's, and each Single below shows nothing
            // already copied before the stop was copied again.
            Assert.Equal(new object[] { 1, 2, 1, 1 }, new[] { "Mails", "Contacts", "Calendars", "Tasks" }.Select(Cell));
            Assert.Single(Destination("Inbox", 1));
            Assert.Equal(2, Destination("Contacts", 2).Count);
            Assert.Single(Destination("Calendar", 1));
            Assert.Single(Destination("Tasks", 1));
        }

        /// <summary>
        /// Reads a field of any visibility by reflection; a wrong name leaves GetField returning
        /// null, so the GetValue call throws.
        /// </summary>
        private static object Field(object p_obj, string p_name)
        {
            return p_obj.GetType().GetField(p_name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(p_obj);
        }

        [Fact]
        public void TheItemTypesAndTheCalendarDatesLeaveOutWhatTheyExclude()
        {
            Mailboxes.FillSamples(Mailboxes.Alice);
            // An extra appointment in the source, later than the sample one.
            new Appointment(Mailboxes.Service(Mailboxes.Alice)) { Subject = "Next year", Start = new DateTime(2022, 3, 1, 10, 0, 0), End = new DateTime(2022, 3, 1, 11, 0, 0) }
                .Save(Mailboxes.FolderOf(Mailboxes.Alice, "\\Calendar"), SendInvitationsMode.SendToNone);
            ChoosePair(true);
            OnUI(() =>
            {
                // Unticking Contacts and Tasks must leave their counts at 0 and write nothing to
                // Contacts.
                m_form.ChkBoxContacts.Checked = m_form.ChkBoxTasks.Checked = false;
                m_form.m_objCalendarFilter.m_IsDateFiletersSelected = true;
                // From and To are the same instant, later on the same day as the "Next year"
                // appointment; the expected result keeps that appointment and leaves out the
                // sample one, while the one mail is still migrated.
                m_form.m_objCalendarFilter.m_FromDate = m_form.m_objCalendarFilter.m_ToDate = new DateTime(2022, 3, 1, 15, 0, 0);
                return 0;
            });
            Start();
            WaitStatus("Completed");
            Assert.Equal(new object[] { 1, 0, 1, 0 }, new[] { "Mails", "Contacts", "Calendars", "Tasks" }.Select(Cell));
            Assert.Equal(new[] { "Next year" }, Destination("Calendar", 1));
            Assert.Single(Destination("Inbox", 1));
            Assert.Empty(Destination("Contacts", 0));
        }

        [Fact]
        public void TheDemoLimitCapsALargerMailbox()
        {
            // 27 mails, each a minute later than the one before; with no samples, the Inbox holds
            // only these.
            for (int i = 1; i <= 27; i++)
            {
                Mailboxes.ImportMime(Mailboxes.Alice, "\\Inbox", Mailboxes.Mime(Mailboxes.Alice, "Mail " + i, Mailboxes.MailSent.AddMinutes(i)));
            }
            ChoosePair(false);
            Start();
            WaitStatus("Completed");
            // The demo limit lets 25 of the 27 through, both in the grid and in the destination.
            Assert.Equal(25, Cell("Mails"));
            Assert.Equal(25, Destination("Inbox", 25).Count);
        }
    }
}

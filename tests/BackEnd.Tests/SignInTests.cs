/*
 * Drives the sign-in view of a MainForm through its text boxes, grid, radio button and selection
 * method, against a mail store in a new temporary folder named by the EWS_STORE environment
 * variable. The constructor seeds two admin accounts and four plain ones before building the form,
 * so the accounts exist before the view signs in. Helpers fill the email and password boxes, write
 * CSV files and collect the alerts raised by SignIn, LoadCSVFile and GetSelectedOptions. Each test
 * compares those alert texts first, then the view's services, grid rows and data tables. xUnit
 * makes a new instance per test, so each test gets its own store, and Dispose closes the form and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Office365ExpressMigrator.View;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Signing in, listing users, loading and checking pairs through the sign-in view as MainForm
    /// hosts it, on accounts of a fresh mailbox folder.
    /// </summary>
    public class SignInTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no dashes) gives each test instance a folder of its
        /// own.
        /// </summary>
        private readonly string m_strStore = Path.Combine(Path.GetTempPath(), "signin-" + Guid.NewGuid().ToString("N"));
        private readonly MainForm m_objForm;
        private readonly Office365SourceView m_objView;

        public SignInTests()
        {
            // Set before any account is added or the form is built, so everything below that reads
            // EWS_STORE finds this instance's folder.
            Environment.SetEnvironmentVariable("EWS_STORE", m_strStore);
            foreach (string strUser in new[] { "admin@src.test", "admin@dst.test" })
            {
                // The true flag marks the admins; the non-admin test signs in with an account
                // added with false and gets an empty grid.
                MailStore.AddUser(strUser, "pw", true);
            }
            // Two plain accounts in the source domain, one in the destination domain and one in a
            // third domain, which the grid test expects in neither list.
            foreach (string strUser in new[] { "b@src.test", "a@src.test", "x@dst.test", "c@other.test" })
            {
                MailStore.AddUser(strUser, "pw", false);
            }
            // Both arguments select Office365 as source and target; StartTests checks that
            // mapping.
            m_objForm = new MainForm("Office365", "Office365");
            // The tests use the view the form holds, so they see it as the form wires it.
            m_objView = m_objForm.m_objSourceView;
        }

        public void Dispose()
        {
            // The form is disposed before the folder is deleted; the recursive delete also removes
            // the pairs.csv the CSV helper writes there.
            m_objForm.Dispose();
            Directory.Delete(m_strStore, true);
        }

        /// <summary>
        /// The flag picks the source or destination boxes; the result lists every alert SignIn
        /// raised, so an empty list means it passed without a message.
        /// </summary>
        private List<string> SignIn(bool source, string address, string password)
        {
            (source ? m_objView.TxtBoxSourceEmail : m_objView.TxtBoxTargetEmail).Text = address;
            (source ? m_objView.TxtBoxSourcePass : m_objView.TxtBoxTargetPass).Text = password;
            return Alerts.Capture(() => m_objView.SignIn(source));
        }

        private string[] Column(string name)
        {
            // A row whose cell holds nothing yields null, which is why the CSV test expects a
            // trailing null after the loaded row.
            return m_objView.dataGridUserList.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[name].Value).ToArray();
        }

        private string LoadCsv(params string[] lines)
        {
            // Kept inside the store folder so Dispose deletes it with the rest.
            string strPath = Path.Combine(m_strStore, "pairs.csv");
            File.WriteAllLines(strPath, lines);
            // Null when no alert came; SingleOrDefault throws on two or more alerts, which fails
            // the test.
            return Alerts.Capture(() => m_objView.LoadCSVFile(strPath)).SingleOrDefault();
        }

        [Fact]
        public void SignInRefusesEmptyFieldsAndAWrongPasswordAndKeepsTheServiceOfTheRightOne()
        {
            // An empty address is refused first, with a message naming the side, whatever the
            // password is.
            Assert.Equal(new[] { "Please enter the source Office365 admin ID and password." }, SignIn(true, "", "pw"));
            Assert.Equal(new[] { "Please enter the destination Office365 admin ID and password." }, SignIn(false, "", ""));
            // With an address but no password the password message comes instead.
            Assert.Equal(new[] { "Please enter the password." }, SignIn(true, "admin@src.test", ""));
            Assert.Equal(new[] { "Invalid admin ID or password." }, SignIn(true, "admin@src.test", "wrong"));
            // A failed attempt leaves no source service behind.
            Assert.Null(m_objView.m_objSourceService);

            // The right password raises no alert and stores both the service and the admin
            // address.
            Assert.Empty(SignIn(true, "admin@src.test", "pw"));
            Assert.NotNull(m_objView.m_objSourceService);
            Assert.Equal("admin@src.test", m_objView.m_SourceAdminEmail);
        }

        [Fact]
        public void TheSourceDomainsUsersFillTheGridAndTheDestinationsAreOffered()
        {
            SignIn(true, "admin@src.test", "pw");
            SignIn(false, "admin@dst.test", "pw");

            // Every source-domain account, the admin included, fills the grid; sorting here means
            // the view's own order is not asserted.
            Assert.Equal(new[] { "a@src.test", "admin@src.test", "b@src.test" }, Column("SourceOffice365UserID").OrderBy(s => s));
            DataGridViewComboBoxColumn destination = (DataGridViewComboBoxColumn)m_objView.dataGridUserList.Columns["DestinationOffice365UserID"];
            // The destination drop-down offers the destination-domain accounts only, not the third
            // domain's.
            Assert.Equal(new[] { "admin@dst.test", "x@dst.test" }, destination.Items.Cast<string>().OrderBy(s => s));
            // The lookups leave each admin's own service acting as that admin.
            Assert.Equal("admin@src.test", m_objView.m_objSourceService.ImpersonatedUserId.m_id);
            Assert.Equal("admin@dst.test", m_objView.m_objTargetService.ImpersonatedUserId.m_id);
        }

        [Fact]
        public void AnAccountThatIsNoAdminSignsInButListsNoUsers()
        {
            // A plain account still signs in and keeps its service, but its listing finds nobody,
            // so the grid stays empty.
            Assert.Empty(SignIn(true, "a@src.test", "pw"));
            Assert.NotNull(m_objView.m_objSourceService);
            Assert.Empty(m_objView.dataGridUserList.Rows);
        }

        [Fact]
        public void ACsvOfEachModeFillsTheGridAndItsTableAndAWrongHeaderChangesNothing()
        {
            // The default mode takes a two-column header; of the two data rows only the first
            // reaches the grid and the impersonation table, the second having as destination an
            // address already used as a source.
            Assert.Null(LoadCsv("Source Office365 User ID,Destination Office365 User ID", "a@src.test,x@dst.test", "b@src.test,a@src.test"));
            Assert.Equal(new[] { "a@src.test", null }, Column("SourceOffice365UserID"));
            // The tick box (Column1), source and destination make three columns in this mode.
            Assert.Equal(3, m_objView.dataGridUserList.Columns.Count);
            Assert.Single(m_objView.m_objImpersonatedDT.Rows);

            // Checking the radio button alone rebuilds the grid to five columns, before any file
            // is loaded.
            m_objView.RdBtnWithoutImp.Checked = true;
            Assert.Equal(5, m_objView.dataGridUserList.Columns.Count);
            // This mode's header names an ID and a password for each side.
            Assert.Null(LoadCsv("Source Office365 ID,Source Office365 Password,Destination Office365 ID,Destination Office365 Password", "a@src.test,pw,x@dst.test,pw"));
            Assert.Equal(new[] { "x@dst.test", null }, Column("DestinationOffice365UserID"));
            // The destination password is kept in this mode's table.
            Assert.Equal("pw", m_objView.m_objWithoutImpersonatedDT.Rows[0]["DestinationPassword"]);

            // A header of neither mode is refused with one alert, and the grid and table keep the
            // previous file's row.
            Assert.Equal("Please select valid csv file.", LoadCsv("Source,Destination", "b@src.test,x@dst.test"));
            Assert.Equal(new[] { "a@src.test", null }, Column("SourceOffice365UserID"));
            Assert.Single(m_objView.m_objWithoutImpersonatedDT.Rows);
        }

        /// <summary>
        /// Sets up to two rows, then calls GetSelectedOptions; a null destination leaves its row
        /// unticked with no destination.
        /// </summary>
        private List<string> Select(out object options, params string[] destinations)
        {
            for (int i = 0; i < destinations.Length; i++)
            {
                DataGridViewRow row = m_objView.dataGridUserList.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["SourceOffice365UserID"].Value == "ab"[i] + "@src.test");
                row.Cells["Column1"].Value = destinations[i] != null;
                row.Cells["DestinationOffice365UserID"].Value = destinations[i];
            }
            // A lambda cannot assign an out parameter, so the result goes through this local
            // first.
            object result = null;
            List<string> alerts = Alerts.Capture(() => result = m_objView.GetSelectedOptions());
            options = result;
            return alerts;
        }

        [Fact]
        public void ATickedPairPassesAndAMailboxOnItselfOrUsedTwiceIsRefused()
        {
            SignIn(true, "admin@src.test", "pw");
            SignIn(false, "admin@dst.test", "pw");
            object options;

            // With no row ticked nothing is returned, only the alert.
            Assert.Equal(new[] { "Please select at least one user to migrate." }, Select(out options, null, null));
            Assert.Empty(Select(out options, "x@dst.test", null));
            // The impersonation table holds the one ticked pair, source in column 0 and
            // destination in column 1.
            Assert.Equal(new[] { "a@src.test,x@dst.test" }, ((Office365ExpressMigrator.Classes.ExportOptions)options).WithImpersonationDataTable.Rows.Cast<System.Data.DataRow>().Select(r => r[0] + "," + r[1]));

            Assert.Equal(new[] { "The source and destination mailboxes are the same. Please select another destination." }, Select(out options, "a@src.test", null));
            Assert.Null(options);
            Assert.Equal(new[] { "A mailbox is used in more than one pair. Please select each source and destination mailbox once." }, Select(out options, "x@dst.test", "a@src.test"));
            Assert.Null(options);
        }
    }
}

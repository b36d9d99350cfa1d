/*
 * Checks that MainForm takes its source and target types from its two string arguments and builds
 * its title from them, and that the calendar filter dialog's Apply handler keeps a valid interval
 * and refuses one that ends before it starts. The handler is private, so it is invoked by
 * reflection and the alerts it raises are collected.
 */
using System;
using System.Reflection;
using Office365ExpressMigrator.Classes;
using Office365ExpressMigrator.View;
using Office365ExpressMigrator.View.DateFilters;
using Xunit;

namespace BackEnd.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowTakesItsTypesFromTheArgumentsAndItsTitleFromTheTexts()
        {
            using (MainForm form = new MainForm("Office365", "Office365"))
            {
                Assert.Equal(Source.Office365, form.SourceType);
                Assert.Equal(Target.Office365, form.TargetType);
                Assert.Equal("Office365 Express Migrator", form.Text);
            }
        }

        private static CalendarDateFilters ApplyRange(DateTime from, DateTime to, out System.Collections.Generic.List<string> alerts)
        {
            // The form is built and disposed only for what its constructor leaves behind; nothing
            // of it is used afterwards.
            new MainForm("Office365", "Office365").Dispose();
            CalendarDateFilters dialog = new CalendarDateFilters();
            // The interval box is ticked so the two pickers take part in the check.
            dialog.ChkBoxInterval.Checked = true;
            dialog.dateTimePickerFrom.Value = from;
            dialog.dateTimePickerTo.Value = to;
            // Found by name among non-public instance methods; if it is renamed GetMethod returns
            // null and Invoke throws, failing the test.
            MethodInfo apply = typeof(CalendarDateFilters).GetMethod("BtnApply_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            // A null sender and EventArgs.Empty stand where a button click's arguments would be.
            alerts = Alerts.Capture(() => apply.Invoke(dialog, new object[] { null, EventArgs.Empty }));
            return dialog;
        }

        [Fact]
        public void CalendarFilterKeepsAGoodRange()
        {
            // Equal bounds count as a valid range.
            using (CalendarDateFilters dialog = ApplyRange(new DateTime(2024, 1, 1), new DateTime(2024, 1, 1), out var alerts))
            {
                Assert.Empty(alerts);
                Assert.True(dialog.m_IsDateFiletersSelected);
                // Only the date parts are compared, so any time of day the dialog sets on either
                // bound does not matter.
                Assert.Equal(new DateTime(2024, 1, 1), dialog.m_FromDate.Date);
                Assert.Equal(new DateTime(2024, 1, 1), dialog.m_ToDate.Date);
            }
        }

        [Fact]
        public void CalendarFilterRefusesARangeThatEndsBeforeItStarts()
        {
            using (CalendarDateFilters dialog = ApplyRange(new DateTime(2024, 3, 1), new DateTime(2024, 2, 1), out var alerts))
            {
                Assert.Equal(new[] { "Calendar filter is not applied. Please select a valid date range." }, alerts);
                // A refused range leaves the flag false and the start at its default,
                // DateTime.MinValue.
                Assert.False(dialog.m_IsDateFiletersSelected);
                Assert.Equal(DateTime.MinValue, dialog.m_FromDate);
            }
        }
    }
}

/*
 * Runs code that may open modal message boxes and collects their texts, closing each box from a
 * polling timer; test parallelization is off for the whole assembly so no two tests run at once in
 * the same process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs code that may show modal alerts, closes each alert as it appears and returns their texts.
    /// </summary>
    internal static class Alerts
    {
        public static List<string> Capture(Action p_action)
        {
            List<string> texts = new List<string>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    // A modal box runs its own message loop, so the timer keeps ticking on this
                    // thread while it is open; the matches are copied first because closing a form
                    // changes OpenForms.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        texts.Add(field == null ? form.Text : (string)field.GetValue(form));
                        form.Close();
                    }
                };
                timer.Start();
                p_action();
            }
            return texts;
        }
    }
}

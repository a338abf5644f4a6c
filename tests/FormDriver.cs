using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Timer = System.Windows.Forms.Timer;
using System.Windows.Forms;

namespace FaxServiceTester.Tests
{
    /// <summary>
    /// Drives Form1 as the program does: shows it, and closes each message box as it opens,
    /// keeping its caption.
    /// </summary>
    internal static class FormDriver
    {
        public static readonly List<string> Captions = new List<string>();

        public static string ShowAndRunChecks(Form1 form)
        {
            return RunUntilTestsDone(form, form.Show);
        }

        // Starts the checks and waits for the "Tests done" box, which ends them.
        public static string RunUntilTestsDone(Form1 form, Action start)
        {
            Captions.Clear();
            Timer timer = StartClosingMessageBoxes(form);
            start();
            DateTime until = DateTime.Now.AddSeconds(60);
            while (!Captions.Contains("Fax Tester") && DateTime.Now < until)
                Application.DoEvents();
            timer.Stop();
            return Control<TextBox>(form, "textBox1").Text;
        }

        // Clicks the button and returns the captions of the message boxes that it opened.
        public static List<string> Click(Form1 form, string button)
        {
            Captions.Clear();
            Timer timer = StartClosingMessageBoxes(form);
            Control<Button>(form, button).PerformClick();
            timer.Stop();
            return new List<string>(Captions);
        }

        public static Timer StartClosingMessageBoxes(Form1 form)
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form open in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    if (open != form)
                    {
                        Captions.Add(open.Text);
                        open.Close();
                    }
                }
            };
            timer.Start();
            return timer;
        }

        // Application.Exit ends the message loops of its thread for good, so a job that closes
        // the tool runs on a thread of its own. Mono posts its quit message to the thread that
        // first used Windows Forms; DoEvents takes it off before it ends the next message box.
        public static void OnOwnThread(Action job)
        {
            Exception failure = null;
            Thread thread = new Thread(delegate ()
            {
                try { job(); }
                catch (Exception e) { failure = e; }
            });
            thread.Start();
            thread.Join();
            Application.DoEvents();
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        public static T Control<T>(Form1 form, string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }
    }
}

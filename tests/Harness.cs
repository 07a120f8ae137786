extern alias copypp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;
using OleDbCommand = copypp::System.Data.OleDb.OleDbCommand;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CopyPP.Tests
{
    /// <summary>
    /// Answers the dialogs that a job opens, as a user would: a message box or other modal form
    /// is read and closed, a file dialog gets the file name SaveAs and OK.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;
        readonly Timer timer = new Timer();
        public readonly List<string> Messages = new List<string>();
        public string SaveAs;

        public Dialogs()
        {
            timer.Interval = 50;
            timer.Tick += Answer;
            timer.Start();
        }

        void Answer(object sender, EventArgs e)
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                FieldInfo owner = form.GetType().GetField("owner", Hidden);
                if (!form.Modal)
                {
                    continue;
                }
                if (owner != null && owner.GetValue(form) is FileDialog dialog)
                {
                    // Clicked from the message loop, not inside this tick, so that a message box the
                    // click opens is answered by a later tick.
                    Harness.Get<ComboBox>(dialog, "fileNameComboBox").Text = SaveAs;
                    form.BeginInvoke(new Action(Harness.Get<Button>(dialog, "openSaveButton").PerformClick));
                    continue;
                }
                FieldInfo text = form.GetType().GetField("msgbox_text", Hidden);
                Messages.Add(text != null ? (string)text.GetValue(form) : form.GetType().Name);
                form.Close();
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    /// <summary>Reaches Form1's private controls and handlers the way the program joins them.</summary>
    static class Harness
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// A new Form1 (Form1_Load left out) over a new, empty database, unregistered: only a
        /// test's own call sets ValredorCom.mycfg.mf.
        /// </summary>
        public static Form1 NewForm()
        {
            File.Delete(Path.Combine(Application.StartupPath, "CopyPP.db"));
            copypp::ValredorCom.mycfg.mf = false;
            return new Form1();
        }

        public static string Beside(string name)
        {
            return Path.Combine(Application.StartupPath, name);
        }

        static string pages;

        /// <summary>
        /// Saves a page for the web stand-in (stubs/web/serve.py), started once and used as the
        /// proxy of every request.
        /// </summary>
        public static void Page(string url, string text, string encoding = "utf-8")
        {
            if (pages == null)
            {
                pages = Beside("web");
                if (Directory.Exists(pages))
                {
                    Directory.Delete(pages, true);
                }
                Process server = Process.Start(new ProcessStartInfo("python3", "serve.py \"" + pages + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = Application.StartupPath
                });
                server.ErrorDataReceived += delegate { };
                server.BeginErrorReadLine();
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.StandardOutput.ReadLine());
                AppDomain.CurrentDomain.ProcessExit += delegate { server.Kill(); };
            }
            string file = Path.Combine(pages, url.Substring("http://".Length) + (url.EndsWith("/") ? "index.html" : ""));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, Encoding.GetEncoding(encoding).GetBytes(text));
        }

        /// <summary>Waits up to ten seconds for a job on another thread to log a text.</summary>
        public static void WaitForLog(object form, string text)
        {
            for (int i = 0; i < 200 && !Log(form).Contains(text); i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            Assert.Contains(text, Log(form));
        }

        public static T Get<T>(object target, string field)
        {
            Type type = target.GetType();
            while (type.GetField(field, Flags) == null)
            {
                type = type.BaseType;
            }
            return (T)type.GetField(field, Flags).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, Flags).SetValue(target, value);
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, Flags).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static void Click(object form, string handler)
        {
            Call(form, handler, form, EventArgs.Empty);
        }

        public static string Log(object form)
        {
            return Get<TextBox>(form, "textBox2").Text;
        }

        /// <summary>Runs one statement through the program's DataBase, values as parameters.</summary>
        public static void Sql(string sql, params object[] values)
        {
            OleDbCommand command = new OleDbCommand(sql);
            foreach (object value in values)
            {
                command.Parameters.AddWithValue("?", value);
            }
            new DataBase().ExecuteCmdNonQuery(command);
        }

        /// <summary>The rows of a query, each as its values joined by '|'.</summary>
        public static string[] Rows(string sql)
        {
            DataTable table = new DataBase().Execute4DataSet(sql).Tables[0];
            string[] rows = new string[table.Rows.Count];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = string.Join("|", table.Rows[i].ItemArray);
            }
            return rows;
        }
    }
}

extern alias copypp;
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using OleDbCommand = copypp::System.Data.OleDb.OleDbCommand;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CopyPP.Tests
{
    /// <summary>Reaches Form1's private controls and handlers the way the program joins them.</summary>
    static class Harness
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>A new Form1 (Form1_Load left out) over a new, empty database.</summary>
        public static Form1 NewForm()
        {
            File.Delete(Path.Combine(Application.StartupPath, "CopyPP.db"));
            return new Form1();
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Flags).GetValue(target);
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

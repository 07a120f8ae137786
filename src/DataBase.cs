/*
 * Wraps OLE DB access to a database whose connection string is built from the application's
 * startup folder, looked-up fragments and, optionally, caller-supplied values. Methods that take
 * an OleDbCommand mostly run on the single shared connection field and open and close it around
 * each call. ExecuteCmdScalar and the string-based methods instead build a fresh connection from
 * the stored string each time. The two batch methods run every statement inside one transaction
 * and commit only after all of them succeed. ExecuteCmd4Reader never opens the shared connection,
 * so callers call Open before reading and Close after.
 */
using System;
using System.Data;
using System.Data.OleDb;
using HiddenStrings;
using System.Windows.Forms;

namespace CopyPP
{
    /// <summary>
    /// 负责数据库的打开、关闭
    /// 提供数据库执行方式
    /// </summary>
    public class DataBase
    {
        /// <summary>
        /// Kept so the per-call methods can create independent connections with the same settings
        /// as the shared one.
        /// </summary>
        private string connectionString;

        /// <summary>
        /// ExecuteCmdNonQuery and ExecuteCmd4DataSet open this connection themselves, so it must be
        /// closed when they are called, or Open throws InvalidOperationException.
        /// </summary>
        private OleDbConnection connection;

        /// <summary>
        /// (DataBase.cs)构造函数
        /// </summary>
        public DataBase() { connectionString = Table.Lookup(0) + Application.StartupPath + Table.Lookup(102); connection = new OleDbConnection(connectionString); }
        /// <summary>
        /// (DataBase.cs)构造函数
        /// </summary>
        public DataBase(string conStr) { connectionString = Table.Lookup(214) + Application.StartupPath + Table.Lookup(316) + conStr + Table.Lookup(322); connection = new OleDbConnection(connectionString); }
        /// <summary>
        /// (DataBase.cs)构造函数
        /// </summary>
        public DataBase(string conStr, string pwd) { connectionString = Table.Lookup(412) + Application.StartupPath + Table.Lookup(514) + conStr + Table.Lookup(520) + pwd; connection = new OleDbConnection(connectionString); }
        /// <summary>
        /// (DataBase.cs)打开数据库
        /// </summary>
        public void Open() { connection.Open(); }
        /// <summary>
        /// (DataBase.cs)关闭数据库
        /// </summary>
        public void Close() { connection.Close(); }
        /// <summary>
        /// (DataBase.cs)获取数据读取器
        /// </summary>
        /// <param name="cmd">数据库访问命令</param>
        /// <returns>数据读取器</returns>
        public OleDbDataReader ExecuteCmd4Reader(OleDbCommand cmd) { cmd.Connection = connection; return cmd.ExecuteReader(); }
        /// <summary>
        /// (DataBase.cs)执行SQL语句
        /// </summary>
        /// <param name="cmd">数据库访问命令</param>
        /// <returns>受影响的行数, 失败抛出异常</returns>
        /// <exception cref="Exception">执行出错</exception>
        public int ExecuteCmdNonQuery(OleDbCommand cmd)
        {
            cmd.Connection = connection;
            connection.Open();
            int rp_r = 0;
            try
            {
                rp_r = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the provider's message, not
                // an OleDbException.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Closing in finally returns the shared connection to the closed state that the
                // next Open expects.
                connection.Close();
            }
            return rp_r;
        }
        /// <summary>
        /// The filled table is named dataMember inside the returned DataSet.
        /// </summary>
        public DataSet ExecuteCmd4DataSet(OleDbCommand cmd, string dataMember)
        {
            cmd.Connection = connection;
            connection.Open();
            OleDbDataAdapter da = new OleDbDataAdapter(cmd);
            DataSet ds = new DataSet();
            // The shared connection is closed even when Fill throws, so a later Open still works.
            try
            {
                da.Fill(ds, dataMember);
            }
            finally
            {
                connection.Close();
            }
            return ds;
        }
        /// <summary>
        /// A private connection keeps this call independent of whether the shared connection is
        /// open. The result is the first column of the first row, or null when the query returns no
        /// rows.
        /// </summary>
        public object ExecuteCmdScalar(OleDbCommand cmd)
        {
            OleDbConnection conn = new OleDbConnection(connectionString);
            cmd.Connection = conn;
            conn.Open();
            object o;
            try
            {
                o = cmd.ExecuteScalar();
            }
            finally
            {
                conn.Close();
            }
            return o;
        }
        /// <summary>
        /// Runs the commands in array order inside one transaction. The return value is 0 on
        /// success whatever the row counts were, and an empty array just commits an empty
        /// transaction.
        /// </summary>
        public int ExecuteCmds(OleDbCommand[] cmds)
        {
            OleDbConnection conn = new OleDbConnection(connectionString);
            try
            {
                conn.Open();
            }
            catch (OleDbException e)
            {
                // A failure to connect surfaces before any transaction exists, so there is nothing
                // to roll back.
                throw new Exception(e.Message);
            }
            OleDbTransaction tran = conn.BeginTransaction();
            try
            {
                for (int i = 0; i < cmds.Length; i++)
                {
                    OleDbCommand cmd = cmds[i];
                    // Each command is rebound to this call's connection and transaction, which
                    // replaces any connection it carried before.
                    cmd.Connection = conn;
                    cmd.Transaction = tran;
                    cmd.ExecuteNonQuery();
                }
                tran.Commit();
                return 0;
            }
            catch (OleDbException e)
            {
                // Rolling back undoes the statements that already ran, so a failed batch leaves no
                // partial changes.
                tran.Rollback();
                throw new Exception(e.Message);
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// (DataBase.cs)执行SQL语句
        /// </summary>
        /// <param name="strOleDb">SQL语句</param>
        /// <returns>成功执行返回 0, 失败抛出异常</returns>
        public int ExecuteNonQuery(string strOleDb)
        {
            OleDbConnection conn = new OleDbConnection(connectionString);
            OleDbCommand cmd = new OleDbCommand(strOleDb, conn);
            conn.Open();
            // The connection is closed whether or not execution throws; on success the result is
            // always 0.
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }
            return 0;
        }
        /// <summary>
        /// Same all-or-nothing behaviour as ExecuteCmds, but for raw SQL strings. One command
        /// object is reused, and only its text changes per statement.
        /// </summary>
        public int ExecuteOleDbs(string[] strOleDbs)
        {
            OleDbConnection conn = new OleDbConnection(connectionString);
            OleDbCommand cmd = new OleDbCommand();
            try
            {
                conn.Open();
            }
            catch (OleDbException e)
            {
                throw new Exception(e.Message);
            }
            OleDbTransaction tran = conn.BeginTransaction();
            try
            {
                cmd.Connection = conn;
                cmd.Transaction = tran;
                for (int i = 0; i < strOleDbs.Length; i++)
                {
                    string str = strOleDbs[i];
                    cmd.CommandText = str;
                    cmd.ExecuteNonQuery();
                }
                tran.Commit();
                return 0;
            }
            catch (OleDbException e)
            {
                tran.Rollback();
                throw new Exception(e.Message);
            }
            finally
            {
                // The reused command is disposed before its connection is closed, on both success
                // and failure.
                cmd.Dispose();
                conn.Close();
            }
        }
        /// <summary>
        /// Fill without a table name puts the rows in a table named "Table" in the returned
        /// DataSet.
        /// </summary>
        public DataSet Execute4DataSet(string strOleDb)
        {
            OleDbConnection conn = new OleDbConnection(connectionString);
            conn.Open();
            OleDbDataAdapter da = new OleDbDataAdapter(strOleDb, conn);
            DataSet ds = new DataSet();
            try
            {
                da.Fill(ds);
            }
            finally
            {
                conn.Close();
            }
            return ds;
        }
    }
}

/*
 * Refreshes the cached product list for the copy, tb or seller node selected in treeView1 and
 * shows the result in dataGrid1. LoadCopyList works out the node's depth and, when mode is 2,
 * first deletes that scope's rows. It then reads the rows still queued in copy$list and
 * copy$1$item and hands each one to getgoodinfos. Finally it queries copy$list again, applies the
 * title filter from textBox5 and binds the rows to the grid. FetchOfferPage downloads one listing
 * page, inserts every offer it finds into copy$list and returns the page count. The stopRequested
 * field lets a running refresh be cancelled between rows.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Soft_Skin;
using System.Net;
using System.IO;
using System.Text;
using Microsoft.VisualBasic;
using System.Data.OleDb;
using System.Net.Sockets;
using System.Web;
using utils;
using System.Data;
using AutoUpdater;

namespace CopyPP
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		#region copy list

        /// <summary>
        /// The node's depth sets the scope (0 = copy, 1 = copy/tb, 2 = copy/tb/seller), and every
        /// later query narrows by the same names. mode 2 purges the stored rows for that scope
        /// first; any other mode keeps them.
        /// </summary>
        private void LoadCopyList(int mode)
        {
            int level = 0; string copyName = "", tbName = ""; string sellerName = "";
            System.Data.OleDb.OleDbDataReader reader;
            string copyId;  string tbId;  string sellerId; string itemUrl;
            DataBase itemDb;
            System.Data.OleDb.OleDbCommand itemCmd;
            System.Data.DataSet ds;
            System.Windows.Forms.DataGridTableStyle tableStyle;
            System.Windows.Forms.DataGridBoolColumn checkColumn;
            System.Windows.Forms.DataGridTextBoxColumn urlColumn, titleColumn;
            // Reset here so that a stop requested during an earlier run does not end this one at
            // once; the first read loop checks it before and after each row.
            stopRequested = false;

            dataGrid1.DataSource = null;
            tabControl1.SelectedTab = tabPage2;

            // With no selection the grid has already been unbound above, so the user is left on
            // tabPage2 with an empty grid.
            if (treeView1.SelectedNode == null)
            {
                fPutLineForMsg("请先选中树节点",1);
                return;
            }
            // Example: selecting a grandchild "7" under "3" under "12" gives level 2, copyName
            // "12", tbName "3", sellerName "7".
            if (treeView1.SelectedNode.Parent == null)
            {
                level = 0;
                copyName = treeView1.SelectedNode.Text;
            }
            else if (treeView1.SelectedNode.Parent.Parent == null)
            {
                level = 1;
                copyName = treeView1.SelectedNode.Parent.Text;
                tbName = treeView1.SelectedNode.Text;
            }
            else
            {
                level = 2;
                copyName = treeView1.SelectedNode.Parent.Parent.Text;
                tbName = treeView1.SelectedNode.Parent.Text;
                sellerName = treeView1.SelectedNode.Text;
            }

            DataBase db = new DataBase();
            System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand();

            // The purge widens with the scope. Level 2 clears list and item rows for one seller.
            // Level 1 also clears copy$user$sellers for the tb. Level 0 also clears copy$user$tbs
            // and copy$user$sellers for the whole copy.
            if (mode == 2)
            {
                fPutLineForMsg("remove clear borwser data...",1);
                if (level == 2)
                {
                    cmd.CommandText = "delete from copy$list where p$m_copy=" + copyName +" and p$m_tb=" + tbName + " and p$m_seller=" + sellerName + "";
                    db.ExecuteCmdNonQuery(cmd);
                    cmd.CommandText = "delete from copy$1$item where p$m_copy=" + copyName + " and p$m_tbname=" + tbName + " and p$m_sellername=" + sellerName + "";
                    db.ExecuteCmdNonQuery(cmd);
                }
                else if (level == 1)
                {
                    cmd.CommandText = "delete from copy$list where p$m_copy=" + copyName + " and p$m_tb=" + tbName + "";
                    db.ExecuteCmdNonQuery(cmd);
                    cmd.CommandText = "delete from copy$1$item where p$m_copy=" + copyName + " and p$m_tb=" + tbName + "";
                    db.ExecuteCmdNonQuery(cmd);
                    cmd.CommandText = "delete from copy$user$sellers where p$m_copy=" + copyName + " and p$m_tb=" + tbName + "";
                    db.ExecuteCmdNonQuery(cmd);
                }
                else if (level == 0)
                {
                    cmd.CommandText = "delete from copy$list where p$m_copy=" + copyName + "";
                    db.ExecuteCmdNonQuery(cmd);
                    cmd.CommandText = "delete from copy$1$item where p$m_copy=" + copyName + "";
                    db.ExecuteCmdNonQuery(cmd);
                    cmd.CommandText = "delete from copy$user$tbs where convert(int,p$m) =" + copyName + "";
                    db.ExecuteCmdNonQuery(cmd);
                    cmd.CommandText = "delete from copy$user$sellers where p$m_copy =" + copyName + "";
                    db.ExecuteCmdNonQuery(cmd);
                }
            }

            fPutLineForMsg("load cache data...", 1);
            // The names are concatenated into the SQL unquoted, so these comparisons only match
            // when the node texts are valid numeric literals.
            if (level == 2)
            {
                cmd.CommandText = "select * from copy$list where p$m_copy=" + copyName + " and p$m_tb=" + tbName + " and p$m_seller=" + sellerName + "";
            }
            else if (level == 1)
            {
                cmd.CommandText = "select * from copy$list where p$m_copy=" + copyName + " and p$m_tb=" + tbName + "";
            }
            else if (level == 0)
            {
                cmd.CommandText = "select * from copy$list where p$m_copy=" + copyName + "";
            }

            db.Open();
            reader = db.ExecuteCmd4Reader(cmd);
            // The loop ends when the reader runs out or stopRequested becomes true, which
            // getgoodinfos or an event handler can set during the call.
            while (reader.Read() && !stopRequested)
            {
                copyId = reader.GetString(0);
                 tbId = reader.GetString(1);
                  sellerId = reader.GetString(2);
                 itemUrl = reader.GetString(3);
                fPutLineForMsg("copy goods " + copyId + "-" + sellerId + "...", 1);
                // A separate DataBase deletes this row's copy/tb/seller entries while the outer
                // reader is still open on db, before getgoodinfos is asked for page 1.
                itemDb = new DataBase();
                itemCmd = new System.Data.OleDb.OleDbCommand("delete from copy$list where p$m_copy=" + copyId + " and p$m_tb=" + tbId + " and p$m_seller=" + sellerId);
                itemDb.ExecuteCmdNonQuery(itemCmd);

                // A failing row is logged and skipped, so one bad URL does not stop the remaining
                // rows.
                try
                {
                    getgoodinfos(level, copyId, tbId, sellerId, itemUrl, 1,"");
                }
                catch (Exception ex)
                {
                    fPutLineForMsg("fail(" + copyId + ":" + sellerId + " - " + ex.Message, 1);
                }

                if (stopRequested)
                {
                    break;
                }
            }
            reader.Close();
            db.Close();

            // copy$1$item rows are only processed for copy or tb scope. Unlike the first pass,
            // this loop never checks stopRequested, so it always runs to the end of the reader.
            if (level < 2)
            {
                fPutLineForMsg("load cache...", 1);
                if (level == 1)
                {
                    cmd.CommandText = "select * from copy$1$item where p$m_copy=" + copyName + " and p$m_tb=" + tbName + "";
                }
                else if (level == 0)
                {
                    cmd.CommandText = "select * from copy$1$item where p$m_copy=" + copyName + "";
                }

                db.Open();
                reader = db.ExecuteCmd4Reader(cmd);
                while (reader.Read())
                {
                    copyId = reader.GetString(0);
                    tbId = reader.GetString(1);
                    // These rows have no seller column; the URL is column 2, not column 3 as in
                    // copy$list.
                    sellerId = "";
                    itemUrl = reader.GetString(2);

                    fPutLineForMsg("copy goods " + copyId + "-" + tbId + "...", 1);
                    itemDb = new DataBase();
                    itemCmd = new System.Data.OleDb.OleDbCommand("delete from copy$1$item where p$m_copy=" + copyId + " and p$m_tb=" + tbId);
                    itemDb.ExecuteCmdNonQuery(itemCmd);

                    try
                    {
                        getgoodinfos(level, copyId, tbId, sellerId, itemUrl, 1,"");
                    }
                    catch (Exception ex)
                    {
                        fPutLineForMsg("fail(" + copyId + ":" + tbId + " - " + ex.Message, 1);
                    }
                }
                reader.Close();
                db.Close();
            }


            // At level 0 the first column is p$m_tb, otherwise p$m_seller. Every variant ends in "
            // order by p$m", which the filter below relies on.
            string sql = "";
            if (level == 0)
            {
                sql = "select p$m_tb,conv2product(p$m_pdurl) as p$m_pdurl,p$m_title from copy$list where p$m_copy=" + copyName + " order by p$m";
            }
            else if (level == 1)
            {
                sql = "select p$m_seller,conv2product(p$m_pdurl) as p$m_pdurl,p$m_title from copy$list where p$m_copy=" + copyName + " and p$m_tb=" + tbName + " order by p$m";
            }
            else if (level == 2)
            {
                sql = "select p$m_seller,conv2product(p$m_pdurl) as p$m_pdurl,p$m_title from copy$list where p$m_copy=" + copyName + " and p$m_tb=" + tbName + " and p$m_seller=" + sellerName + " order by p$m";
            }



            // Full-width commas are treated like ASCII ones. Comma-separated groups must all match
            // (AND), while space-separated words inside a group are alternatives (OR). Example:
            // "red shoe, big" gives ((p$m_title like '%red%') or (p$m_title like '%shoe%')) and
            // ((p$m_title like '%big%')).
            string filter = textBox5.Text.Trim().Replace("，", ",");
            if (filter.Length > 0)
            {
                string[] groups = filter.Split(',');
                string where = "";
                for (int gi = 0; gi < groups.Length; gi++)
                {
                    string group = groups[gi].Trim();
                    if (group.Length > 0)
                    {
                        // Opening parentheses are stripped from the group; closing ones are left
                        // in the words.
                        group = group.Replace("(", "");
                        string[] words = group.Split(' ');
                        string orPart = "";
                        for (int wi = 0; wi < words.Length; wi++)
                        {
                            string word = words[wi].Trim();
                            if (word.Length > 0)
                            {
                                // Single quotes are doubled so that a word can sit inside the SQL
                                // string literal.
                                orPart = orPart + ((orPart.Length > 0) ? " or " : "") + "(p$m_title like '%" + word.Replace("'", "''") + "%')";
                            }
                        }
                        if (orPart.Length > 0)
                        {
                            where = where + ((where.Length > 0) ? " and " : "") + "(" + orPart + ")";
                        }
                    }
                }
                if (where.Length > 0)
                {
                    // The filter is spliced in just before the ordering clause, so it is ANDed
                    // with the scope condition.
                    sql = sql.Replace(" order by p$m", " and (" + where + ") order by p$m");
                }
            }

            cmd.CommandText = sql;
            ds = db.ExecuteCmd4DataSet(cmd, "copys");
            // AllowNew is turned off so that the grid offers no blank row for adding records.
            ds.Tables[0].DefaultView.AllowNew = false;

            dataGrid1.TableStyles.Clear();
            dataGrid1.DataSource = ds.Tables[0];
            // The table style only takes effect because its MappingName equals the name of the
            // table being bound.
            tableStyle = new System.Windows.Forms.DataGridTableStyle();
            tableStyle.MappingName = ds.Tables[0].TableName;
            tableStyle.RowHeadersVisible = false;
            dataGrid1.TableStyles.Add(tableStyle);
            dataGrid1.TableStyles[0].GridColumnStyles.Clear();
            // Bound to p$m, with 1 as checked and 0 as unchecked; AllowNull false keeps it a
            // two-state box.
            checkColumn = new System.Windows.Forms.DataGridBoolColumn();
            checkColumn.MappingName = "p$m";
            checkColumn.Width = 50;
            checkColumn.TrueValue = 1;
            checkColumn.FalseValue = 0;
            checkColumn.AllowNull = false;
            checkColumn.HeaderText = "";
            checkColumn.ReadOnly = false;
            dataGrid1.TableStyles[0].GridColumnStyles.Add(checkColumn);

            urlColumn = new System.Windows.Forms.DataGridTextBoxColumn();
            urlColumn.MappingName = "p$m_pdurl";
            urlColumn.HeaderText = "商品地址";
            urlColumn.ReadOnly = true;
            // With a width of 0 the URL column stays in the style, and its value stays reachable,
            // but it is not visible.
            urlColumn.Width = 0;
            urlColumn.NullText = "";
            dataGrid1.TableStyles[0].GridColumnStyles.Add(urlColumn);

            titleColumn = new System.Windows.Forms.DataGridTextBoxColumn();
            titleColumn.MappingName = "p$m_title";
            titleColumn.HeaderText = "商品名称";
            titleColumn.ReadOnly = true;
            titleColumn.Width = 289;
            // The handler is attached to Click on the cell editor, so a single click on a title
            // runs DataGridCell_DoubleClick.
            titleColumn.TextBox.Click += new EventHandler(DataGridCell_DoubleClick);
            dataGrid1.TableStyles[0].GridColumnStyles.Add(titleColumn);

            fPutLineForMsg((filter.Length > 0 ? "used filter " + filter + " ; " : "") + "any goods " + ds.Tables[0].Rows.Count.ToString() + "", 1);
            tabControl1.SelectedTab = tabPage1;
        }


        /// <summary>
        /// Returns the total page count parsed from the page. From page 2 on, the page number is
        /// added after "&amp;viewType=grid"; a URL without that text is fetched unchanged.
        /// </summary>
        private int FetchOfferPage(int mode, string copyId, string tbId, string sellerId, string url, int page)
        {
            if (page > 1)
            {
                url = url.Replace("&viewType=grid", "&viewType=grid&page=" + page.ToString() + "");
            }
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            Stream ostream = res.GetResponseStream();
            // The body is decoded with the system's default ANSI code page, not with the charset
            // of the response.
            StreamReader reader = new StreamReader(ostream, Encoding.Default);
            string html = reader.ReadToEnd();
            reader.Close();
            string total;

            // Takes the 16 characters that start 11 past "totalPage" and cuts them at the first
            // double quote. If they begin with 34 and then a quote, the method returns 34; text
            // that is not a number makes int.Parse throw at the end.
            total = html.Substring(html.IndexOf("totalPage") + 11, 16);
            total = total.Substring(0, total.IndexOf("\""));

            // Everything before "offerList" is dropped, so the offer search only scans the list
            // section; without that marker Substring throws.
            html = html.Substring(html.IndexOf("offerList"));


            int pos = html.IndexOf("offerId\":");
            DataBase db = new DataBase();
            System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand();
            int count = 0;
            // The html string is consumed as the loop moves forward. A match at index 0 cannot
            // occur, because the text starts with "offerList".
            while (pos > 0)
            {
                // Skips 13 characters from the match, which is the 9 of the marker plus 4 more,
                // and then takes a fixed 32-character offer id.
                html = html.Substring(pos + 13);
                string offerId = html.Substring(0, 32);

                html = html.Substring(html.IndexOf("subject\":") + 9);
                // The title is everything between "subject": and "swatchImgUrl", trimmed. Any
                // quotes or separators in between stay in the stored title.
                string title = html.Substring(0, html.IndexOf("swatchImgUrl")).Trim();

                // OLE DB matches the ? placeholders by the order the parameters are added, not by
                // name; only copyId is concatenated into the text. The offer id is stored in
                // p$m_pdurl.
                cmd.CommandText = "insert into copy$list(p$m_copy,p$m_tb,p$m_seller,p$m_title,p$m_pdurl) values(" + copyId + ",?,?,?,?)";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@p_tb", tbId);
                cmd.Parameters.AddWithValue("@p_seller", sellerId);
                cmd.Parameters.AddWithValue("@p_title", title);
                cmd.Parameters.AddWithValue("@p_pdurl", offerId);
                db.ExecuteCmdNonQuery(cmd);
                pos = html.IndexOf("offerId\":");
                count++;
            }

            fPutLineForMsg("url " + copyId + ":" + sellerId + "," + page + " list -> " + count + "", 1);

            // The page count is returned for the caller to use; this method itself fetches only
            // the one page it was given.
            return int.Parse(total);
        }

		#endregion
	}
}

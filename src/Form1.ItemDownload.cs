/*
 * Fetches a product web page, cuts it down to the region around its description markup, and stores
 * the item, its image tags and their image URLs as rows in an OleDb database while mirroring them
 * into treeView1. fDoDown drives the flow: it validates textBox4, downloads and backs up the page,
 * extracts the title and description region, then calls AddCategoryDesc followed by the two insert
 * helpers for each image tag. The insert helpers only add a tree node when a parent node with the
 * exact text already exists, so they depend on AddCategoryDesc or fRefreshTree having created it
 * first. Progress and errors are written through fPutLineForMsg into textBox2, and other handlers
 * open configText, wipe all four tables, or show the jinqunshequ prompt before a conversion.
 */
using System;
using System.Net;
using System.Web;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Text.RegularExpressions;

namespace CopyPP
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Sends the given referer and the user agent from the resources, then decodes the body
        /// with the system default ANSI encoding rather than the charset the server declares. A
        /// failed request makes GetResponse throw, and that exception reaches the caller.
        /// </summary>
        private string GetPage(string URL, string referer)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL);
            req.Referer = referer;
            req.UserAgent = CopyPP.Resource1.STR_UserAgent;
            HttpWebResponse myResp = (HttpWebResponse)req.GetResponse();
            Stream resStream = myResp.GetResponseStream();
            StreamReader resStreamReader;
            resStreamReader = new StreamReader(resStream, System.Text.Encoding.Default);
            string strWeb = resStreamReader.ReadToEnd();
            resStreamReader.Close();
            myResp.Close();
            return strWeb;
        }

        /// <summary>
        /// Builds a three-level tree: comType rows at the top, comBigCate rows with a matching
        /// fType beneath each, and comSmallCate rows matching both fType and fBigCateId beneath
        /// those, each level sorted by fTop descending, then fCode. Each level opens its own
        /// DataBase, so the outer reader stays open while the inner queries run.
        /// </summary>
        private void fRefreshTree()
        {
            treeView1.Nodes.Clear();
            DataBase db;
            OleDbCommand dbcmd;
            OleDbDataReader dataReader;
            OleDbDataReader dataReader2;
            OleDbDataReader dataReader3;
            TreeNode node;
            TreeNode node2;
            db = new DataBase();
            dbcmd = new OleDbCommand("select fCode,fName From comType order by fTop desc, fCode");
            db.Open();
            dataReader = db.ExecuteCmd4Reader(dbcmd);
            while (dataReader.Read())
            {
                // The node text is fCode, the same value bound as fType below, so a node's text
                // doubles as its key; the insert helpers depend on this when they search the tree
                // by Text.
                node = new TreeNode(dataReader.GetString(0));
                DataBase db2 = new DataBase();
                OleDbCommand dbcmd2 = new OleDbCommand("select fBigCateId,fName From comBigCate where fType=? order by fTop desc, fCode");
                dbcmd2.Parameters.AddWithValue("?", dataReader.GetString(0));
                db2.Open();
                dataReader2 = db2.ExecuteCmd4Reader(dbcmd2);
                while (dataReader2.Read())
                {
                    node2 = new TreeNode(dataReader2.GetString(0));

                    DataBase db3 = new DataBase();
                    OleDbCommand dbcmd3 = new OleDbCommand("select fName From comSmallCate where fType=? and fBigCateId=? order by fTop desc, fCode");
                    // OleDb binds '?' parameters by position, so fType has to be added before
                    // fBigCateId to match the order in the SQL.
                    dbcmd3.Parameters.AddWithValue("?", dataReader.GetString(0));
                    dbcmd3.Parameters.AddWithValue("?", dataReader2.GetString(0));
                    db3.Open();
                    dataReader3 = db3.ExecuteCmd4Reader(dbcmd3);
                    while (dataReader3.Read())
                    {
                        node2.Nodes.Add(new TreeNode(dataReader3.GetString(0)));
                    }
                    dataReader3.Close();
                    db3.Close();

                    node.Nodes.Add(node2);
                }
                dataReader2.Close();
                db2.Close();
                treeView1.Nodes.Add(node);
            }
            dataReader.Close();
            db.Close();
        }

        private void fPutLineForMsg(string Msg, int Level)
        {
            // Level 3 messages are dropped; every other level is logged the same way.
            if (Level == 3)
            {
                return;
            }
            // Once the box holds more than 200000 characters it is emptied, so the log starts over
            // instead of growing without limit.
            if (textBox2.TextLength > 200000)
            {
                textBox2.Text = "";
                textBox2.Clear();
            }
            Msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + Msg + "\r\n";
            // Any failure while appending is swallowed, so logging never interrupts the caller.
            try
            {
                textBox2.AppendText(Msg);
            }
            catch (Exception e)
            {
            }
        }

        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ValredorCom.m.ExitApp();
        }

        private void admin_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            fOpenWeb();
        }

        private void btnAdmin_Click(object sender, System.EventArgs e)
        {
            fOpenWeb();
        }

        private void fOpenWeb()
        {
            // Running Process.Start on a separate thread keeps the UI thread responsive while the
            // shell launches configText.
            System.Threading.Thread thAdmin = new System.Threading.Thread(new System.Threading.ThreadStart(fOpenWeb0));
            thAdmin.Start();
        }

        private void fOpenWeb0()
        {
            // With a single string, Process.Start lets the shell pick the program that opens
            // configText.
            System.Diagnostics.Process.Start(configText);
        }

        private void moveWeb_LinkClicked(object sender, System.EventArgs e)
        {
            fOpenWeb();
        }

        //作废
        private void cmdPower_Click(object sender, System.EventArgs e)
        {
            Application.DoEvents();
        }

        private void btnReg_Click(object sender, System.EventArgs e)
        {
            // Only pumps pending window messages; the button has no other effect.
            Application.DoEvents();
        }

        //作废
        private void btnSign_Click(object sender, System.EventArgs e)
        {
            Application.DoEvents();
        }

        /// <summary>
        /// Unregistered, the jinqunshequ prompt is shown first, and both paths then run the same
        /// download. Any exception ends up only as a log line.
        /// </summary>
        private void btnDownN_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (IsRegistered())
                {
                    fDoDown();
                }
                else
                {
                    jinqunshequ();
                    fDoDown();
                }
            }
            catch (Exception e2)
            {
                fPutLineForMsg("程序错误：" + e2.Message, 1);
            }
        }

        /// <summary>
        /// Runs the whole download on the UI thread. Validation failures show a message box and
        /// return; a missing title or description marker logs a message and switches back to
        /// tabPage1; exceptions go to the catch in btnDownN_Click.
        /// </summary>
        private void fDoDown()
        {
            // 代码验证
            if (textBox4.Text.Length < 1)
            {
                MessageBox.Show(CopyPP.Resource1.STR_NotInputURL);
                textBox4.Focus();
                return;
            }
            // The prefix test is case-sensitive and runs on the untrimmed text, so leading spaces
            // make it fail even though url is trimmed below.
            if (textBox4.Text.StartsWith("http://item.taobao.com") == false)
            {
                MessageBox.Show(CopyPP.Resource1.STR_URLError);
                textBox4.Focus();
                return;
            }
            // ---------------
            tabControl1.SelectedTab = tabPage2;

            string url = textBox4.Text.Trim();
            // A fresh container for each download means no cookies from an earlier item are sent
            // with this request.
            this.cookies = new CookieContainer();
            // The input box is cleared before the request, so the URL has to be entered again if
            // the download fails.
            textBox4.Text = "";

            // 取得页面
            this.fPutLineForMsg(CopyPP.Resource1.STR_GetNetPage1 + url + CopyPP.Resource1.STR_GetNetPage2, 1);
            HttpWebRequest req0 = (HttpWebRequest)WebRequest.Create(url);
            req0.CookieContainer = this.cookies;
            req0.UserAgent = CopyPP.Resource1.STR_UserAgent;
            HttpWebResponse myResp = (HttpWebResponse)req0.GetResponse();
            Stream resStream = myResp.GetResponseStream();
            StreamReader resStreamReader;
            // Both backup files are written with the same STR_CurCode encoding that reads the
            // page, so they keep the text exactly as it was decoded.
            resStreamReader = new StreamReader(resStream, System.Text.Encoding.GetEncoding(CopyPP.Resource1.STR_CurCode));
            string strWeb = resStreamReader.ReadToEnd();
            resStreamReader.Close();
            // 备份到ItemSrc.txt
            StreamWriter sw3 = new StreamWriter(Application.StartupPath + CopyPP.Resource1.STR_pageDir + "ItemSrc.txt", false, System.Text.Encoding.GetEncoding(CopyPP.Resource1.STR_CurCode));
            sw3.Write(strWeb);
            sw3.Close();
            // 简体化
            strWeb = txtConvSimple(strWeb);
            // 备份到ItemOut.txt
            sw3 = new StreamWriter(Application.StartupPath + CopyPP.Resource1.STR_pageDir + "ItemOut.txt", false, System.Text.Encoding.GetEncoding(CopyPP.Resource1.STR_CurCode));
            sw3.Write(strWeb);
            sw3.Close();
            // 删除不能解析的JS
            strWeb = strWeb.Replace("widget.tb_page.disableScript();", "");
            strWeb = strWeb.Replace("<![CDATA[", "");
            // 获取商品名称
            string itemName = strWeb.Substring(strWeb.IndexOf("<title>") + 7);
            itemName = itemName.Substring(0, itemName.IndexOf("</title>"));
            // Only hexadecimal references are decoded here, for example "&#x41;" becomes "A" (0x41
            // = 65), before the site suffix is removed.
            itemName = HTMLDecode(itemName.Trim()).Replace("-淘宝网", "");
            if (itemName.Length < 1)
            {
                this.fPutLineForMsg(CopyPP.Resource1.STR_FindItemNameFail + url + CopyPP.Resource1.STR_RetryAgain01, 1);
                tabControl1.SelectedTab = tabPage1;
                return;
            }
            // 获取介绍
            int intDesc = strWeb.IndexOf("attributes-list");
            // Both markers are looked up, and the attributes-list one is preferred when it is
            // found after the first character.
            int intDesc2 = strWeb.IndexOf("descdetail-page");
            if (intDesc < 0 && intDesc2 < 0)
            {
                this.fPutLineForMsg(CopyPP.Resource1.STR_FindDescNodeFail + url + CopyPP.Resource1.STR_RetryAgain02, 1);
                tabControl1.SelectedTab = tabPage1;
                return;
            }
            // 截取多余的HTML
            string temp;
            string temp2;
            ArrayList arr = new ArrayList();
            Match mat;
            string key;
            string val;
            this.fPutLineForMsg("商品名称：" + itemName + "，来源：" + url + "", 1);
            if (intDesc > 0)
            {
                // The page is cut just before the marker and then back to the last "<body" before
                // it; temp keeps that body tag up to, but not including, its closing ">".
                strWeb = strWeb.Substring(0, intDesc);
                strWeb = strWeb.Substring(strWeb.LastIndexOf("<body"));
                temp = strWeb.Substring(0, strWeb.IndexOf(">"));
            }
            else
            {
                // Adding 19 keeps the 15-character marker plus the 4 characters after it, and temp
                // runs from the last "<body class=" to that cut.
                strWeb = strWeb.Substring(0, intDesc2 + 19);
                temp = strWeb.Substring(strWeb.LastIndexOf("<body class="));
            }
            this.fPutLineForMsg(CopyPP.Resource1.STR_FindDescNode + temp + CopyPP.Resource1.STR_FindNodeSub, 1);
            // 优化文档
            strWeb = RemoveTagBlocks(temp);
            // 简体化
            strWeb = txtConvSimple(strWeb);
            // Unlike the two earlier backups, this file is written with the system default
            // encoding.
            sw3 = new StreamWriter(Application.StartupPath + CopyPP.Resource1.STR_pageDir + "ItemText.txt", false, System.Text.Encoding.Default);
            sw3.Write(strWeb);
            sw3.Close();
            // 插入入类别
            AddCategoryDesc(itemName, url);
            this.fPutLineForMsg(CopyPP.Resource1.STR_InsertComTypeSucc + itemName + CopyPP.Resource1.STR_InsertComTypeSucc_01, 1);
            // 图片抽取
            temp = "";
            temp2 = "";
            arr = new ArrayList();
            // Group 1 is everything inside the tag after "<", group 3 the attributes before src,
            // and group 4 the unquoted src value. For <img data-ks-lazyload="a.jpg" src="s.gif">,
            // group 3 holds the lazy-load attribute, so val becomes a.jpg, not s.gif.
            for (mat = (Regex.Match(strWeb, @"<(img(([^>]*?)\ssrc[\s]*=[\s]*[""']{0,1}([^""'\s>]*)[^>]*))>", RegexOptions.IgnoreCase | RegexOptions.Singleline)); mat.Success; mat = mat.NextMatch())
            {
                temp = mat.Groups[1].Value;
                if (mat.Groups[3].Value.Contains("data-ks-lazyload"))
                {
                    val = Regex.Match(mat.Groups[3].Value, @"data-ks-lazyload[\s]*=[\s]*[""']{0,1}([^""^' ]*)[""']{0,1}", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value;
                }
                else if (mat.Groups[4].Value.Contains("data-ks-lazyload"))
                {
                    val = Regex.Match(mat.Groups[4].Value, @"data-ks-lazyload[\s]*=[\s]*[""']{0,1}([^""^' ]*)[""']{0,1}", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value;
                }
                else
                {
                    // With no lazy-load attribute, the plain src value is used as the image URL.
                    val = mat.Groups[4].Value;
                }
                // The tag text and URL are packed into one string joined by "^^^" and split apart
                // again below. If the URL is empty, RemoveEmptyEntries leaves a single piece, and
                // the [1] index below throws.
                arr.Add(temp + "^^^" + val);
            }
            foreach (string key2 in arr)
            {
                key = key2.Split(new string[] { "^^^" }, StringSplitOptions.RemoveEmptyEntries)[0];
                val = key2.Split(new string[] { "^^^" }, StringSplitOptions.RemoveEmptyEntries)[1];
                // This pattern stops at a space, and its first capture is the src value that the
                // inner loop compares against.
                Match regexSrc = Regex.Match(key, @"src[\s]*=[\s]*[""']{0,1}([^""^' ]*)[""']{0,1}", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (regexSrc.Success)
                {
                    temp2 = regexSrc.Groups[1].Value;
                    // Adds a row keyed by item and image URL holding the full tag text; the tree
                    // node created here is the parent that InsertCategoryDescSmallImgDate looks
                    // for below.
                    InsertCategoryDescImgDate(itemName, val, key, 0);
                    this.fPutLineForMsg(CopyPP.Resource1.STR_ImgUrl + val + CopyPP.Resource1.STR_FindNodeSub2, 1);

                    // 细化图片段
                    foreach (string key3 in arr)
                    {
                        string key4 = key3.Split(new string[] { "^^^" }, StringSplitOptions.RemoveEmptyEntries)[0];
                        string val2 = key3.Split(new string[] { "^^^" }, StringSplitOptions.RemoveEmptyEntries)[1];
                        // Unlike the pattern above, this one allows spaces but rejects a value
                        // starting with '.', '/' or '^', so the two captures can differ for the
                        // same tag.
                        Match regexSrc2 = Regex.Match(key4, @"src[\s]*=[\s]*[""']{0,1}([^\.^\/][^""^']*)[""']{0,1}", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        if (regexSrc2.Success && regexSrc2.Groups[1].Value == temp2)
                        {
                            this.fPutLineForMsg(CopyPP.Resource1.STR_ImgInSectionItem + val + "]->[" + val2 + "]", 1);
                            InsertCategoryDescSmallImgDate(itemName, val, val2, key4, 0);
                        }
                    }
                }
            }
            this.fPutLineForMsg(CopyPP.Resource1.STR_ImgExtract, 1);
            // 图片抽取 结束
            {
                // Takes the digits after the first "id=" in the URL, so "...?id=12345&x=1" gives
                // "12345", and a URL without "id=" gives an empty string.
                string SectionItemID = (Regex.Match(url, @"id=(\d*)")).Groups[1].Value;

                // The value 99 for fIsHide separates this summary row from the image rows, which
                // are all inserted with 0.
                InsertCategoryDescImgDate(itemName, CopyPP.Resource1.STR_AllDesc, SectionItemID + CopyPP.Resource1.STR_DescMainText, 99); // 插入默认值

                tabControl1.SelectedTab = tabPage1;
            }
        }

        /// <summary>
        /// Only hexadecimal references are decoded; named and decimal entities pass through
        /// unchanged. Each loop copies the text before "&amp;#x", skips those 3 characters, parses
        /// the hex digits up to ";" and appends that character, so "a&amp;#x41;b" gives "aAb". Text
        /// that is not hex makes int.Parse throw a FormatException.
        /// </summary>
        private string HTMLDecode(string html)
        {
            string retHTML = "";
            int intIndex = html.IndexOf("&#x");
            if (intIndex < 0)
            {
                return html;
            }
            while (intIndex >= 0)
            {
                retHTML += html.Substring(0, intIndex);
                html = html.Substring(intIndex + 3);
                intIndex = html.IndexOf(";");
                if (intIndex < 0) //没找到是结尾
                {
                    // With no ";" left, one is appended so the rest of the string is read as the
                    // digits; "&#x41" at the end still gives "A".
                    html += ";";
                    intIndex = html.IndexOf(";");
                }
                int intValue = int.Parse(html.Substring(0, intIndex), System.Globalization.NumberStyles.HexNumber);
                retHTML += ((char)intValue).ToString();
                html = html.Substring(intIndex + 1);
                intIndex = html.IndexOf("&#x");
            }
            return retHTML + html;
        }

        /// <summary>
        /// Inserts a row with both the small image URL and its tag HTML, then adds a node under the
        /// matching type and name in the tree. If either tree node is missing, only the database
        /// changes. Any error, including a failed insert, is logged, and the tree stays as it was.
        /// </summary>
        private void InsertCategoryDescSmallImgDate(string descType, string descName, string SmallURL, string SmallIMGHTML, int Hide)
        {
            try
            {
                DataBase db;
                OleDbCommand dbcmd;
                db = new DataBase();
                // Hide is written into the SQL as integer text, and the four strings are bound by
                // position in column order.
                dbcmd = new OleDbCommand("insert into comDesc(fType,fName,fSmallURL,fSmallIMGHtm,fIsHide) values(?,?,?,?," + Hide + ")");
                dbcmd.Parameters.AddWithValue("?", descType);
                dbcmd.Parameters.AddWithValue("?", descName);
                dbcmd.Parameters.AddWithValue("?", SmallURL);
                dbcmd.Parameters.AddWithValue("?", SmallIMGHTML);
                db.ExecuteCmdNonQuery(dbcmd);
                int i;
                // Only the first top-level node whose text equals descType is searched, and only
                // its first child whose text equals descName gets the new node.
                for (i = 0; i < this.treeView1.Nodes.Count; i++)
                {
                    if (this.treeView1.Nodes[i].Text.Equals(descType))
                    {
                        TreeNode n = this.treeView1.Nodes[i];
                        int j;
                        for (j = 0; j < n.Nodes.Count; j++)
                        {
                            if (n.Nodes[j].Text.Equals(descName))
                            {
                                n.Nodes[j].Nodes.Add(new TreeNode(SmallURL));
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                this.fPutLineForMsg(e.Message, 1);
            }
        }

        /// <summary>
        /// Same pattern as above, one level up: the row goes into comDesc, and a child node is
        /// added under the type node only if one with that exact text exists. Errors are logged.
        /// </summary>
        private void InsertCategoryDescImgDate(string descType, string descName, string strImgHTML, int Hide)
        {
            try
            {
                DataBase db;
                OleDbCommand dbcmd;
                db = new DataBase();
                // The strings are bound by position in column order, while the Hide value is
                // written into the SQL text.
                dbcmd = new OleDbCommand("insert into comDesc(fType,fName,fIMGHtm,fIsHide) values(?,?,?," + Hide + ")");
                dbcmd.Parameters.AddWithValue("?", descType);
                dbcmd.Parameters.AddWithValue("?", descName);
                dbcmd.Parameters.AddWithValue("?", strImgHTML);
                db.ExecuteCmdNonQuery(dbcmd);
                int i;
                for (i = 0; i < this.treeView1.Nodes.Count; i++)
                {
                    if (this.treeView1.Nodes[i].Text.Equals(descType))
                    {
                        this.treeView1.Nodes[i].Nodes.Add(new TreeNode(descName));
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                this.fPutLineForMsg(e.Message, 1);
            }
        }

        /// <summary>
        /// Returns 1 without inserting anything when comDesc already has a row with this fType;
        /// otherwise it adds a comType row and a top-level tree node and returns 0. The check reads
        /// comDesc, not comType.
        /// </summary>
        private int AddCategoryDesc(string Code, string Name)
        {
            DataBase db = new DataBase();
            OleDbCommand dbcmd = new OleDbCommand("select * from comDesc where fType=?");
            dbcmd.Parameters.AddWithValue("?", Code);
            db.Open();
            OleDbDataReader dataReader = db.ExecuteCmd4Reader(dbcmd);
            if (dataReader.Read())
            {
                this.fPutLineForMsg("记录已存，已更新记录：" + Code + "", 1);
                dataReader.Close();
                db.Close();
                return (1);
            }
            dataReader.Close();
            db.Close();
            dbcmd.CommandText = "insert into comType(fCode,fName) values(?,?)";
            // The command is reused, and clearing matters because OleDb binds by position: the old
            // fType value would otherwise be bound first.
            dbcmd.Parameters.Clear();
            dbcmd.Parameters.AddWithValue("?", Code);
            dbcmd.Parameters.AddWithValue("?", Name);
            db.ExecuteCmdNonQuery(dbcmd);
            this.treeView1.Nodes.Add(new TreeNode(Code));

            return (0);
        }

        private void btnClearRec_Click(object sender, System.EventArgs e)
        {
            // Deletes every row from the four tables in turn, clearing the tree after comSmallCate
            // and the grid after comDesc. Nothing is caught, so a failed delete skips the later
            // tables and leaves tabPage2 selected.
            tabControl1.SelectedTab = tabPage2;
            DataBase db = new DataBase();
            OleDbCommand dbcmd = new OleDbCommand("delete * From comType");
            db.ExecuteCmdNonQuery(dbcmd);
            this.fPutLineForMsg("清除商品记录成功 comType", 1);
            dbcmd.CommandText = "delete * From comBigCate";
            db.ExecuteCmdNonQuery(dbcmd);
            this.fPutLineForMsg("清除商品的品牌记录成功 comBigCate", 1);
            dbcmd.CommandText = "delete * From comSmallCate";
            db.ExecuteCmdNonQuery(dbcmd);
            treeView1.Nodes.Clear();
            this.fPutLineForMsg("清除商品的属性记录成功 comSmallCate", 1);
            dbcmd.CommandText = "delete * From comDesc";
            db.ExecuteCmdNonQuery(dbcmd);
            dataGrid1.DataSource = null;
            this.fPutLineForMsg("清除商品介绍记录成功 comDesc", 1);
            this.fPutLineForMsg("系统物理优化成功", 1);
            tabControl1.SelectedTab = tabPage1;
        }

        /// <summary>
        /// Unregistered, the jinqunshequ prompt is shown first. Mode 1 selects this direction of conversion, and 2
        /// the other.
        /// </summary>
        private void btnZHTtoJT_Click(object sender, System.EventArgs e)
        {
            if (!IsRegistered())
            {
                jinqunshequ();
            }
            fChangeToAim(1);
        }

        private void btnJTtoZHT_Click(object sender, System.EventArgs e)
        {
            if (!IsRegistered())
            {
                jinqunshequ();
            }
            fChangeToAim(2);
        }
    }
}

/*
 * Part of Form1 that scrapes catalog and product listings from web pages into an OLE DB database
 * and then reshapes those tables. Each scraping handler downloads a page, cuts it into rows by
 * searching for fixed markers, and inserts each row with parameterised commands. Progress goes to
 * fPutLineForMsg while tabPage2 is shown. The catalog handlers refill Pcatalog. srhProdMenu reads
 * the upId values back from Pcatalog to fetch one product page per catalog and fill product.
 * Failed catalogs are marked 'aaa' so a second mode can retry them. Other handlers copy ProdCat
 * data, merge products into a chosen tree node, and log in by POST while keeping the session
 * cookies.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Text;
using System.Web;

namespace CopyPP
{
	/// <summary>
	/// Form1 的摘要说明。
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Counts lowercase "&lt;li" sequences with a small state machine: '&lt;' sets state 1, 'l'
		/// in state 1 sets state 2, 'i' in state 2 counts one and resets, and any other character
		/// resets. For example, "&lt;ul&gt;&lt;li&gt;a&lt;/li&gt;&lt;LI&gt;" gives 1, because
		/// "&lt;/li" is broken by '/' and "&lt;LI" is uppercase. Characters outside ASCII become
		/// '?' after GetBytes, so they only reset the state.
		/// </summary>
		private int GetLCount(string strLCount)
		{
			int matchState = 0;
			int liCount = 0;
				
			byte[] Buffer = System.Text.Encoding.ASCII.GetBytes(strLCount);

			foreach(byte Item in Buffer)
			{
				char mChar = (char)Item;
				switch(mChar)
				{
					// A '<' always restarts the match, even in state 1 or 2, so "<<li" still
					// counts once.
					case '<':
						matchState = 1;
						continue;
					case 'l':
						if (matchState == 1)
							matchState = 2;
						else
							matchState =0;
						continue;
					case 'i':
						if (matchState==2)
						{
							liCount=liCount+1;
							matchState =0;
						}
						else
							matchState =0;
						continue;
					
					default:
						matchState =0;
						continue;
				}
			}
			return liCount;
		}

		private void srhCategoryMenu1_Click(object sender, System.EventArgs e)
		{
            tabControl1.SelectedTab = tabPage2;
            HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(new System.Uri("http://ec.alisoft.com/cgi-bin/creditdsr/ratedetail.htm?userId=cxw003"));
            HttpWebResponse HttpWResp = (HttpWebResponse)myReq.GetResponse();
            Stream myStream = HttpWResp.GetResponseStream();
            StreamReader sr = new StreamReader(myStream, System.Text.Encoding.GetEncoding("gb2312"));
            // The page is read whole with the gb2312 code page before any parsing.
            string pageRegion = "";
            pageRegion = sr.ReadToEnd();
            sr.Close();

            DataBase DB = new DataBase();
            System.Data.OleDb.OleDbCommand  DBCmd = new System.Data.OleDb.OleDbCommand();
            // Pcatalog is emptied before parsing, so a failure later in the loop leaves only the
            // rows inserted so far.
            DBCmd.CommandText = "delete from pcatalog";
            DB.ExecuteCmdNonQuery(DBCmd);
            fPutLineForMsg("流程开始",1);

            // The region keeps only the text from the first "<tr" up to the first "/table" after
            // it. Both markers must exist, or Substring throws before the loop starts.
            pageRegion=pageRegion.Substring(pageRegion.IndexOf("<tr"));
			pageRegion=pageRegion.Substring(0,pageRegion.IndexOf("/table"));

			int rowPos = pageRegion.IndexOf("<tr");
			// The region begins with "<tr", so the first match is at index 0 and is read too.
			while(rowPos >= 0)
			{
                // The cut skips 7 characters past the start of "<tr". For example, with "<tr
                // id=1>A1</tr>", the region becomes "=1>A1</tr>", PageHTML is "=1>A1", and upId
                // below is "A1".
                pageRegion = pageRegion.Substring(rowPos + 7);
				string PageHTML = pageRegion.Substring(0,pageRegion.IndexOf("</tr>"));

                string spurl = "";

                #region get upId  from  pageRegion
                // upId is the text between the next '>' and the '<' after it. If no '<' follows,
                // Substring gets a length of -1 and throws, and that exception is not caught here.
                pageRegion = pageRegion.Substring(pageRegion.IndexOf(">") + 1);
                string upId = pageRegion.Substring(0, pageRegion.IndexOf("<"));
                #endregion

                string imgUrl = "";

                fPutLineForMsg("[" + PageHTML + "] " + upId + " ", 1);

                // spurl and imgUrl stay empty in this handler. Only UpId and the raw row text in
                // UpDesc carry data.
                DBCmd.CommandText = "insert into Pcatalog (UpId,spUrl,imgUrl,UpDesc) values(?,?,?,?)";
                DBCmd.Parameters.Clear();
                DBCmd.Parameters.AddWithValue("?", upId);
                DBCmd.Parameters.AddWithValue("?", spurl);
                DBCmd.Parameters.AddWithValue("?", imgUrl);
                DBCmd.Parameters.AddWithValue("?", PageHTML);

                try
                {
                    // A failed insert logs the message and ends the handler. Rows already inserted
                    // stay in Pcatalog.
                    DB.ExecuteCmdNonQuery(DBCmd);
                }
                catch(System.Exception ex)
                {
                    fPutLineForMsg(ex.Message,1);
                    return;
                }
                // The next "<tr" is searched only in the text left after the upId cut. The loop
                // ends when none remains.
                rowPos = pageRegion.IndexOf("<tr");
			}
			fPutLineForMsg("流程结束",1);
		}

		private void srhProdMenu11_Click(object sender, System.EventArgs e)
		{
            tabControl1.SelectedTab = tabPage2;
            HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(new System.Uri("http://wwww.meileqin.com/"));
            HttpWebResponse HttpWResp = (HttpWebResponse)myReq.GetResponse();
            Stream myStream = HttpWResp.GetResponseStream();
            StreamReader sr = new StreamReader(myStream,Encoding.UTF8);
            string pageRegion = "";
            pageRegion = sr.ReadToEnd();
            sr.Close();

            DataBase DB = new DataBase();
            System.Data.OleDb.OleDbCommand DBCmd = new System.Data.OleDb.OleDbCommand();
            DBCmd.CommandText = "delete from pcatalog";
            DB.ExecuteCmdNonQuery(DBCmd);
            fPutLineForMsg("流程开始", 1);

            // Here the region runs from the first "<tr" to the "<OUTCATALOG" marker, and the page
            // is decoded as UTF-8.
            pageRegion = pageRegion.Substring(pageRegion.IndexOf("<tr"));
            pageRegion = pageRegion.Substring(0, pageRegion.IndexOf("<OUTCATALOG"));

            int rowPos = pageRegion.IndexOf("<tr");
            while (rowPos >= 0)
            {
                // The cut skips 5 characters past the start of "<tr", then takes the row up to
                // "</tr>" as the description.
                pageRegion = pageRegion.Substring(rowPos + 5);
                string PageHTML = pageRegion.Substring(0, pageRegion.IndexOf("</tr>"));

                #region get upId & spurl  from  pageRegion
                // Each offset equals the length of its marker ("background=" is 11, "target=" 7,
                // "<IMG border=" 12, "<a href=\"" 9), so each value starts just after its marker.
                // The markers must appear in this order, because every search starts where the
                // previous cut ended.
                pageRegion = pageRegion.Substring(pageRegion.IndexOf("background=") + 11);
                string spurl = pageRegion.Substring(0, pageRegion.IndexOf("width=\""));

                pageRegion = pageRegion.Substring(pageRegion.IndexOf("target=") + 7);
                // upId is everything from after "target=" up to "</A>", so it includes the target
                // value as well as the link text.
                string upId = pageRegion.Substring(0, pageRegion.IndexOf("</A>"));

                pageRegion = pageRegion.Substring(pageRegion.IndexOf("<IMG border=") + 12);
                string imgUrl = pageRegion.Substring(0, pageRegion.IndexOf(" "));

                pageRegion = pageRegion.Substring(pageRegion.IndexOf("<a href=\"") + 9);
                // upUrl is parsed so the region moves past the link, but it is not stored. The
                // next "<tr" is searched only after it.
                string upUrl = pageRegion.Substring(0, pageRegion.IndexOf("\""));
                #endregion

                fPutLineForMsg("[" + PageHTML + "] " + upId + " ", 1);

                DBCmd.CommandText = "insert into Pcatalog (UpId,spUrl,imgUrl,UpDesc) values(?,?,?,?)";
                DBCmd.Parameters.Clear();
                DBCmd.Parameters.AddWithValue("?", upId);
                DBCmd.Parameters.AddWithValue("?", spurl);
                DBCmd.Parameters.AddWithValue("?", imgUrl);
                DBCmd.Parameters.AddWithValue("?", PageHTML);

                try
                {
                    DB.ExecuteCmdNonQuery(DBCmd);
                }
                catch (System.Exception ex)
                {
                    fPutLineForMsg(ex.Message, 1);
                    return;
                }
                rowPos = pageRegion.IndexOf("<tr");
            }
            fPutLineForMsg("流程结束", 1);
 
		}

		private void srhProdMenu2_Click(object sender, System.EventArgs e)
		{

			srhProdMenu(0);

		}

		/// <summary>
		/// mode == 0 clears the rows marked 'aaa' and scrapes every catalog row not marked 'aaa'. Any
		/// other value scrapes only the rows marked 'aaa'. The catch below sets that mark, so mode
		/// 1 re-runs the catalogs that failed.
		/// </summary>
		private void srhProdMenu(int mode)
		{

            fPutLineForMsg("开始",1);
            tabControl1.SelectedTab = tabPage2;
            DataBase DB = new DataBase();
            System.Data.OleDb.OleDbCommand DBCmd = new System.Data.OleDb.OleDbCommand();
            if (mode == 0)
            {
                // Mode 0 first removes the product and pimginfo rows marked 'aaa', then selects
                // the catalogs not marked.
                DBCmd.CommandText = "delete from product where xxx1='aaa'";
                DB.ExecuteCmdNonQuery(DBCmd);
                DBCmd.CommandText = "delete from pimginfo where xxx1='aaa'";
                DB.ExecuteCmdNonQuery(DBCmd);
                fPutLineForMsg("删除旧数据", 1);
                DBCmd.CommandText = "select UpID,imgURL ,XXX1 from Pcatalog where XXX1 <> 'aaa'";
            }
            else
            {
                DBCmd.CommandText = "select UpID,imgURL ,XXX1 from Pcatalog where XXX1 = 'aaa'";
            }
            // DB stays open with the reader for the whole loop. Each insert and each mark uses a
            // separate DataBase object.
            DB.Open();
            System.Data.OleDb.OleDbDataReader PCatalogRow = DB.ExecuteCmd4Reader(DBCmd);

            #region while(PCatalogRow.Read())

            while (PCatalogRow.Read())
            {

                 string upId ,imgURL;

                 try
                {
                    upId = PCatalogRow.GetString(0);
                    imgURL = PCatalogRow.GetString(1);

                    #region 得到 page 对象

                    // One list page per catalog, built from upId and asking for 100 items per
                    // page.
                    string pageobj = "http://shop.example/CommodityListPage.aspx?XXXXXXXXXXX=" + upId + "&pagesize=100";
                    HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(pageobj);
                    HttpWebResponse HttpWResp = (HttpWebResponse)myReq.GetResponse();
                    Stream myStream = HttpWResp.GetResponseStream();
                    StreamReader sr = new StreamReader(myStream,Encoding.UTF8);
                    string pageRegion = "";
                    pageRegion = sr.ReadToEnd();
                    sr.Close();

                    #endregion

                    #region  进行 处理
                   
                    // Each product row is cut with the same marker sequence as the catalog page,
                    // but with uppercase "<TR>" and "</TR>". tPName, spurl, tImgurl and the row
                    // text become one product row.
                    int rowPos = pageRegion.IndexOf("<TR>");
                    while(rowPos > 0)
                    {
                        pageRegion = pageRegion.Substring(rowPos + 5);
                        string LinkObj = pageRegion.Substring(0,pageRegion.IndexOf("</TR>"));

                        pageRegion = pageRegion.Substring(pageRegion.IndexOf("background=") + 11);
                        string spurl = pageRegion.Substring(0, pageRegion.IndexOf("width=\""));

                        pageRegion = pageRegion.Substring(pageRegion.IndexOf("target=") + 7);
                        string tPName = pageRegion.Substring(0, pageRegion.IndexOf("</A>"));

                        pageRegion = pageRegion.Substring(pageRegion.IndexOf("<IMG border=") + 12);
                        string tImgurl = pageRegion.Substring(0, pageRegion.IndexOf(" "));

                        pageRegion = pageRegion.Substring(pageRegion.IndexOf("<a href=\"") + 9);
                        string tProdUrl = pageRegion.Substring(0, pageRegion.IndexOf("\""));

                        fPutLineForMsg("[" + upId + "][" + imgURL + "] " + LinkObj + " : " + tPName + " ", 1);

                        DataBase DB1 = new DataBase();
                        System.Data.OleDb.OleDbCommand DBCmd1 = new System.Data.OleDb.OleDbCommand();
                        // The insert does not set the catalog upId, and imgURL from Pcatalog is
                        // only logged.
                        DBCmd1.CommandText = "insert into product (PName,spUrl,Imgurl,PViewText) values(?,?,?,?)";
                        DBCmd1.Parameters.AddWithValue("?", tPName);
                        DBCmd1.Parameters.AddWithValue("?", spurl);
                        DBCmd1.Parameters.AddWithValue("?", tImgurl);
                        DBCmd1.Parameters.AddWithValue("?", LinkObj);

                        try
                        {
                            DB1.ExecuteCmdNonQuery(DBCmd1);
                        }
                        catch (System.Exception ex)
                        {
                            fPutLineForMsg(ex.Message, 1);
                            // An insert failure ends the whole run at once, after closing the
                            // reader and the connection.
                            PCatalogRow.Close();
                            DB.Close();
                            return;
                        }

                        rowPos = pageRegion.IndexOf("<TR>");

                    }

                    #endregion
                }
                catch(System.Exception ex)
                {
                    fPutLineForMsg(PCatalogRow.GetString(0) + " eerrrrrr," + ex.Message, 1);

                    DataBase DB1 = new DataBase();
                    System.Data.OleDb.OleDbCommand DBCmd1 = new System.Data.OleDb.OleDbCommand();
                    // The mark matches on upId, so every Pcatalog row sharing that upId is marked.
                    DBCmd1.CommandText = "update Pcatalog set xxx1='aaa' where upId=?";
                    DBCmd1.Parameters.AddWithValue("?", PCatalogRow.GetString(0));
                    DB1.ExecuteCmdNonQuery(DBCmd1);

                    System.Threading.Thread.Sleep(500);
                    continue;
                }

                // The half-second pause spaces out the page requests. DoEvents lets the form
                // repaint and update the log during the long loop; the catch path skips it.
                System.Threading.Thread.Sleep(500);
                Application.DoEvents();
            }
            #endregion 
            PCatalogRow.Close();
            DB.Close();

			fPutLineForMsg("结束",1);
		}

		private void srhProdMenu3_Click(object sender, System.EventArgs e)
		{
			srhProdMenu(1);
		}

		private void replaceDoubleMenu1_Click(object sender, System.EventArgs e)
		{
            DataBase DB = new DataBase();
            System.Data.OleDb.OleDbCommand DBCmd = new System.Data.OleDb.OleDbCommand();

            // Products whose upid matches any Pcatalog upid get the prefix "LCXX". After that they
            // no longer match unless Pcatalog also holds the prefixed value.
            DBCmd.CommandText = "update product set upid='LCXX'+UpID where upid in(select upid from pcatalog)";
            DB.ExecuteCmdNonQuery(DBCmd);

            DBCmd.CommandText = "delete from ProdCatCopy";
            DB.ExecuteCmdNonQuery(DBCmd);

            // ProdCatCopy is emptied and refilled with all of ProdCat. The insert with select *
            // needs both tables to have the same column layout.
            DBCmd.CommandText = "insert into ProdCatCopy select * from ProdCat";
            DB.ExecuteCmdNonQuery(DBCmd);
            fPutLineForMsg("复制 ProdCat ---> ProdCatCopy", 1);
		}

		private void replaceDoubleMenu2_Click(object sender, System.EventArgs e)
		{
            // Runs prepareCatalogCopy and then copyCatalogDesc.
            prepareCatalogCopy();
            copyCatalogDesc();
		}

		private void copyCatalogDesc()
		{
            DataBase DB = new DataBase();
            System.Data.OleDb.OleDbCommand DBCmd = new System.Data.OleDb.OleDbCommand();
            DataBase DBRead = new DataBase();
            // All descriptions are blanked first. A Pcatalog row that matches no ProdCat row ends
            // with an empty description, not a stale one.
            System.Data.OleDb.OleDbCommand ReadCmd = new System.Data.OleDb.OleDbCommand("update pcatalog set updesc = ''");
            DBRead.ExecuteCmdNonQuery(ReadCmd);
            ReadCmd.CommandText = "select upId,upUrl,up2Id,updesc from ProdCat";
            DBRead.Open();
            // DBRead keeps the reader open while DB runs the updates. GetString throws on a NULL
            // column, so all four ProdCat columns must be filled.
            System.Data.OleDb.OleDbDataReader CatRow = DBRead.ExecuteCmd4Reader(ReadCmd);
            while (CatRow.Read())
            {
                string upId = CatRow.GetString(0);
                string upUrl = CatRow.GetString(1);
                string up2Id = CatRow.GetString(2);
                string upDesc = CatRow.GetString(3);
                // A description is copied only when upId, upUrl and up2Id all match. One ProdCat
                // row can update several Pcatalog rows, and a later match overwrites an earlier
                // one.
                DBCmd.CommandText = "update pcatalog set updesc = ? where upId = ? and upUrl = ? and up2Id = ?";
                DBCmd.Parameters.Clear();
                DBCmd.Parameters.AddWithValue("?", upDesc);
                DBCmd.Parameters.AddWithValue("?", upId);
                DBCmd.Parameters.AddWithValue("?", upUrl);
                DBCmd.Parameters.AddWithValue("?", up2Id);
                DB.ExecuteCmdNonQuery(DBCmd);
            }
            CatRow.Close();
            DBRead.Close();
		}

		private void clearProdCatCopy()
		{
            DataBase DB = new DataBase();
            System.Data.OleDb.OleDbCommand DBCmd = new System.Data.OleDb.OleDbCommand();
            // Removes every ProdCatCopy row, the same step replaceDoubleMenu1 runs before copying.
            DBCmd.CommandText = "delete from ProdCatCopy";
            DB.ExecuteCmdNonQuery(DBCmd);
		}

		private void prepareCatalogCopy()
		{
		}

		#region Login代码

        public CookieContainer Login()
        {
            // Each call replaces the cookies field with a new container, so cookies from an
            // earlier login are dropped.
            cookies = new CookieContainer();

            // The account comes from the loginUser and loginPassword settings in CopyPP.exe.config.
            string postData="TPL_username="+ConfigurationManager.AppSettings["loginUser"]+"&TPL_password="+ConfigurationManager.AppSettings["loginPassword"]+"&TPL_redirect_url=http://jiangnan.1688.com/myalibaba/myalibaba.htm";
            // The form body is sent as gb2312 bytes, and ContentLength is set from the byte count,
            // not the character count.
            Encoding encode = Encoding.GetEncoding("gb2312");
            byte[] byteDate = encode.GetBytes(postData);

            HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create("https://login.taobao.com/member/login.jhtml");
            myReq.KeepAlive = false;
            myReq.Method = "POST";
            myReq.ContentType = "application/x-www-form-urlencoded";
            myReq.ContentLength = byteDate.Length;
            Stream newStream = myReq.GetRequestStream();

            // Send the data.
            newStream.Write(byteDate, 0, byteDate.Length);
            newStream.Close();

            myReq.CookieContainer = cookies;
            HttpWebResponse HttpWResp = (HttpWebResponse)myReq.GetResponse(); ;
            // The response cookies are added to the same container. The method returns that
            // container, which is also kept in the cookies field.
            cookies.Add(HttpWResp.Cookies);

            Stream myStream = HttpWResp.GetResponseStream();
            // The reply is decoded with Encoding.Default, the system's ANSI code page.
            StreamReader sr = new StreamReader(myStream, System.Text.Encoding.Default);
            string pageRegion = "";
            pageRegion = sr.ReadToEnd();
            sr.Close();

            // RSfHJN1lUh is true only when the fixed marker text appears after the first character
            // of the reply. A match at index 0 gives false.
            if (pageRegion.IndexOf("语音拉单") > 0)
                RSfHJN1lUh = true;
            else
                RSfHJN1lUh = false;

            return cookies;
        }
		#endregion


		private void 生成产品分类树ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// 生成产品分类树

            if (treeView1.SelectedNode == null)
            {
                fPutLineForMsg("请选择某个节点", 1);
                return;
            }

            String key;
            // key is the text of the ancestor two levels up, or of the top node if that is closer.
            // A top-level node gives its own text, a child gives its parent's, and a grandchild
            // gives its grandparent's. Deeper nodes also use the grandparent, which is not then
            // the top node.
            if (treeView1.SelectedNode.Parent == null)
            {
                key = treeView1.SelectedNode.Text;
            }
            else
            {
                if (treeView1.SelectedNode.Parent.Parent == null)
                {
                    key = treeView1.SelectedNode.Parent.Text;
                }
                else
                {
                    key = treeView1.SelectedNode.Parent.Parent.Text;
                }
            }


            DataBase DB = new DataBase();
            System.Data.OleDb.OleDbCommand DBCmd = new System.Data.OleDb.OleDbCommand();
            // The single parameter is added once and kept for all four commands. Each command has
            // exactly one "?" placeholder, so OLE DB binds key to it every time.
            DBCmd.Parameters.AddWithValue("?", key);
            // These three updates move products to key when key is the catalog's second, third or
            // fourth level id. Only products with xxx1 above 0 are moved.
            DBCmd.CommandText = "update product inner join pcatalog on product.upid = pcatalog.upid set product.upid = pcatalog.up2id where pcatalog.up2id = ? and product.xxx1>0";
            DB.ExecuteCmdNonQuery(DBCmd);
            DBCmd.CommandText = "update product inner join pcatalog on product.upid = pcatalog.upid set product.upid = pcatalog.up3id where pcatalog.up3id = ? and product.xxx1>0";
            DB.ExecuteCmdNonQuery(DBCmd);
            DBCmd.CommandText = "update product inner join pcatalog on product.upid = pcatalog.upid set product.upid = pcatalog.up4id where pcatalog.up4id = ? and product.xxx1>0";
            DB.ExecuteCmdNonQuery(DBCmd);
            // Runs last so that the products just moved under key are also reset to 0. Products
            // with xxx1 of 0 are skipped by the moves above.
            DBCmd.CommandText = "update product set xxx1=0 where upid = ? and xxx1>0";
            DB.ExecuteCmdNonQuery(DBCmd);

            // The grid is cleared and the tree rebuilt so the moved products show under the chosen
            // node.
            this.dataGrid1.DataSource = null;
            this.fRefreshTree();

            fPutLineForMsg("该节点以下的产品转移至该节点完成", 1);
		}

		private void cxwxdswToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}
	}
	
}

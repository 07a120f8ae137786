using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Soft_Skin;
using NewBase;
using System.Data.OleDb;
using System.Data;
using AutoUpdater;

namespace CopyPP
{
    /// <summary>
    /// Form1 的摘要说明。
    /// </summary>
	public partial class Form1 : System.Windows.Forms.Form
	{
        /// <summary>
        /// Gets the item title from page HTML. It prefers the text after the first link with
        /// target="_blank" whose text holds a "/div", and falls back to the last space-separated
        /// word of &lt;title&gt;. It returns "" when neither marker is found after position 0.
        /// </summary>
        string GetMsg(string m) {
            string rs = "";
            
			
			int sIndex = m.IndexOf("target=\"_blank\">");

			if (sIndex > 0 && m.Substring(sIndex, m.IndexOf("</a>", sIndex) - sIndex).Contains("/div")) {
				string s = m.Substring(sIndex);
				s = s.Substring(0, s.IndexOf("</a>"));
				s = s.Substring(0, s.LastIndexOf("/div"));

				sIndex = s.IndexOf("</li>");
				if (sIndex > 0) {
					// The 12 covers the 5 characters of "</li>" plus 7 more, so everything up to
					// 12 characters past the start of "</li>" is dropped.
					s = s.Substring(sIndex + 12); 
				}
				rs= s.Replace("<b>", "").Replace("</b>", "").Replace("<u>", "").Replace("</u>", "").Replace("<dfn>", "");
			}
			else {
				sIndex = m.IndexOf("<title>");//title
				if (sIndex > 0) {
					string s = m.Substring(sIndex);
					s = s.Substring(0, s.IndexOf("</title>")).Replace("<title>", "").Replace("_天猫Tmall.com", "");
					// With the "_天猫Tmall.com" suffix removed, only the text after the last space
					// is kept. A title without spaces is kept whole.
					rs = s.Substring(s.LastIndexOf(" ") + 1).Trim();
				}
			}
            return rs;
        }
        /// <summary>
        /// Falls back to "其它" when the page has no selected last breadcrumb span.
        /// </summary>
        string GetCatalog(string m) {
            string rs="";
            System.Text.RegularExpressions.Match md=System.Text.RegularExpressions.Regex.Match(m, @"<span class=""selected last""[^>]*>(.*?)</span>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            if(md.Success)
            {
                rs = md.Groups[1].Value;
            }
            else
            {
                rs = "其它";
            }
            return rs;
        }
        /// <summary>
        /// Keeps the first maxCategories ';'-separated parts, each followed by ';'. For example,
        /// "a;b;c" with a limit of 2 gives "a;b;". A limit of 0 returns the input unchanged.
        /// </summary>
        string FormatCat(string m) { 
            if(maxCategories==0)
            {
                return m;
            }
			string[] categories = m.Split(';');

            string str = "";

            
	
            for(int i=0;i<this.maxCategories&&i<categories.Length;i++)
            {
                str += categories[i]+";" ;
            }
            return str;
        }
        /// <summary>
        /// Caps titles at 15 characters.
        /// </summary>
        string FormatTitle(string m) {
            if(m.Length>15)
            {
                return m.Substring(0, 15);
            }
            return m;
        }
       
        /// <summary>
        /// Collection runs entirely inside StartCollect; this handler only starts it.
        /// </summary>
        void button1_Click(object sender, System.EventArgs e) {
            this.StartCollect();
        }
        /// <summary>
        /// Returns true when no t_copy row matches all three values, meaning the item is new. Null
        /// arguments are compared as empty strings.
        /// </summary>
        bool CheckRepead(string name, string 采集标题,string category)
        {
            bool flag=true;
            DataBase db = new DataBase();
            // OleDb binds '?' by position, so the three AddWithValue calls must stay in the same
            // order as the placeholders.
            OleDbCommand cmd = new OleDbCommand("select content from t_copy where 采集类目=? and 标题=? and 类目=?");
            cmd.Parameters.AddWithValue("@采集类目", name ?? "");
            cmd.Parameters.AddWithValue("@标题", 采集标题 ?? "");
            cmd.Parameters.AddWithValue("@类目", category ?? "");
            db.Open();
            OleDbDataReader reader = db.ExecuteCmd4Reader(cmd);
            if(reader.Read())
            {
                flag=false;
            }
            reader.Close();
            db.Close();
            return flag;
        }
        /// <summary>
        /// Scans m for item links and rewrites each matching link into fetched content, copying the
        /// surrounding text as is. step records how far parsing got, so the message in the outer catch
        /// shows where parsing stopped.
        /// </summary>
        string FMDL(string name, string m, string referer) {
            int step = 9000;
            string result;
            try {
                string output ="";
                int linkPos = m.IndexOf("http://item.taobao.com/item.htm?id=");
                // Each pass cuts everything up to and including itemLink from m. itemLink always
                // starts with the link prefix, so it is never empty and the loop always moves
                // forward.
                while(linkPos>=0) {
                    step = 9001;
                    output += m.Substring(0,linkPos);
                    step = 9002;
                    m = m.Substring(linkPos);
                    step = 9003;
                    int linkEnd = m.IndexOf('\"');
                    string itemLink = "";
                    if (linkEnd > 0) {
                        itemLink = m.Substring(0, linkEnd);
                    } else {
                        linkEnd = m.IndexOf("<");
                        if (linkEnd > 0) {
                            itemLink = m.Substring(0, linkEnd);
                        } else {
                            itemLink = m.Substring(0);
                        }
                    }
                    step = 9004;
                    string lowerLink = itemLink.ToLower();
                    // A link is rewritten only if it names one of these sub-pages and either
                    // checkBox4 is checked, or checkBox3 is checked and the link also contains
                    // "charset" or "const". Any other link is copied unchanged.
                    if ((lowerLink.IndexOf("detail") > 0
                        || lowerLink.IndexOf("desc") > 0
                        || lowerLink.IndexOf("album") > 0
                        || lowerLink.IndexOf("ratesum") > 0
                        || lowerLink.IndexOf("view_count") > 0
                        || lowerLink.IndexOf("recommend") > 0
                        || lowerLink.IndexOf("freight") > 0)
                        && (this.checkBox4.Checked || (this.checkBox3.Checked && (lowerLink.IndexOf("charset") > 0 || lowerLink.IndexOf("const") > 0)))) {
                        int tagEnd = itemLink.IndexOf(">");
                        if (tagEnd > 0) {
                            itemLink = itemLink.Substring(0, tagEnd);
                        }
                        // The suffix is the text from the last '/', cut at the first ':'. A
                        // query-style "/?id=" suffix becomes "/01.htm", and any other suffix longer
                        // than 4 characters becomes "/full.htm".
                        string fileSuffix = itemLink.Substring(itemLink.LastIndexOf("/"));
                        int colonPos = fileSuffix.IndexOf(":");
                        if (colonPos > 0) {
                            fileSuffix = fileSuffix.Substring(0, colonPos);
                        }
                        if (fileSuffix.ToLower().StartsWith("/?id=")) {
                            fileSuffix = "/01.htm";
                        }
                        else if (fileSuffix.Length > 4) {
                            fileSuffix = "/full.htm";
                        }

                        // DateTime.Now.Ticks goes into the hash so the same link gives a different
                        // name on each call. The result is name + "-" + hash + fileSuffix.
                        string localName = name+"-"+GetMD5(itemLink,DateTime.Now.Ticks.ToString())+fileSuffix;

                        try {

                            // The link is shown in the status first and cleared afterwards. If the
                            // fetch throws, the catch leaves the raw link in the status, and
                            // nothing is added to the output for that link.
                            fPutLineForMsg(itemLink, 1);

                            string sContent = DownloadImage(itemLink, localName, referer);

                            fPutLineForMsg("" ,1);

                            // A one-character or empty result adds nothing. Otherwise quotes are
                            // escaped so the content can sit inside a getAlbum(" string literal.
                            if (sContent.Length > 1)
                                output += "getAlbum(\"" + sContent.Replace("\"", "\\\"");
                            else {
                                output+= "" ;
                            }
                            

                        } catch (System.Exception) {
                            fPutLineForMsg(itemLink, 1);
                        }
                    }else 
                    {
                        output += itemLink;
                    }
                    m = m.Substring(itemLink.Length);
                    linkPos = m.IndexOf("http://item.taobao.com/item.htm?id=");
                }
                output += m;
                result = output;
            } catch(System.Exception ex) {
                // The error text is the step number followed by the exception message, e.g.
                // "9003-起...".
                fPutLineForMsg(step.ToString()+"-起"+ex.Message, 1);
                result = m;
            }
            return result;
        }
        /// <summary>
        /// Removes each occurrence of `startMarker` together with the text up to and including the following
        /// "&lt;/a&gt;"; with no "&lt;/a&gt;" after it, only `startMarker` is removed. The loop ends only when `startMarker`
        /// is no longer found.
        /// </summary>
        string DeleteMSG(string text, string startMarker)
        {
            while (true)
            {
                int startPos = text.IndexOf(startMarker);
                if (startPos < 0)
                {
                    break;
                }
                string s1 = text.Substring(0, startPos);
                string s2 = text.Substring(startPos);
                text = s1 + (s2.IndexOf("</a>") < 0 ? s2.Substring(startMarker.Length) : s2.Substring(s2.IndexOf("</a>") + 4));
            }
            return text;
        }
		/// <summary>
		/// Each option is kept between runs as an empty marker file in the startup folder. The file
		/// exists exactly while the box is checked.
		/// </summary>
		void CopyNet_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.checkBox3.Checked)
			{
				System.IO.StreamWriter objWrite = System.IO.File.CreateText(Application.StartupPath + @"\USE_COPY.NET");
				objWrite.Close();
			}
			else
			{
				if(System.IO.File.Exists(Application.StartupPath + @"\USE_COPY.NET"))
					System.IO.File.Delete(Application.StartupPath + @"\USE_COPY.NET");
			}
		}
        void CopyNet2_CheckedChanged(object sender, System.EventArgs e)
        {
            if (checkBox4.Checked)
            {
                System.IO.StreamWriter objWrite = System.IO.File.CreateText(Application.StartupPath + @"\USE_COPY.NET2");
                objWrite.Close();
            }
            else
            {
                if (System.IO.File.Exists(Application.StartupPath + @"\USE_COPY.NET2"))
                    System.IO.File.Delete(Application.StartupPath + @"\USE_COPY.NET2");
            }
        }
        void DataGridCell_DoubleClick(object sender, System.EventArgs e)
        {
            // The handler is attached to the grid's cell editing TextBox, so its Parent is the
            // grid. Column 1 holds the link.
            System.Windows.Forms.DataGrid grid = (System.Windows.Forms.DataGrid)((System.Windows.Forms.TextBox)sender).Parent;
            string link = grid[grid.CurrentCell.RowNumber, 1].ToString();
            Uri uri;
            // Only absolute http or https links are passed to the shell.
            if (Uri.TryCreate(link, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
        }
        /// <summary>
        /// Percent-encodes the GB2312 bytes of str. A multi-byte character becomes one escape per
        /// byte. Letters, digits and "%=#&amp;?:/_.-~" stay literal, so an existing '%' is not
        /// re-encoded. A space, byte 0x20, becomes "%20".
        /// </summary>
        public string UrlEncodeGB(string str)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            byte[] bytes = System.Text.Encoding.GetEncoding("gb2312").GetBytes(str);
            foreach (byte b in bytes)
            {
                bool plain = (b >= 'a' && b <= 'z')
                    || (b >= '0' && b <= '9')
                    || (b >= 'A' && b <= 'Z')
                    || "%=#&?:/_.-~".IndexOf((char)b) >= 0;
                if (plain)
                {
                    sb.Append((char)b);
                }
                else
                {
                    sb.Append("%" + b.ToString("X2"));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Any I/O error while creating or removing the marker is ignored, and the checkbox keeps
        /// its new state.
        /// </summary>
        void CheckBox5_ChechdChanged(object sender, System.EventArgs e) {
            try {
                if (this.checkBox5.Checked) {
                    System.IO.StreamWriter objWrite = new System.IO.StreamWriter(Application.StartupPath + @"\TAOBAO.txt", false);
                    objWrite.Close();
                } else {
                    System.IO.File.Delete(Application.StartupPath + @"\TAOBAO.txt");
                }
            } catch (System.Exception) {
            }
		}
		void TaobaoRelate_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.checkBox6.Checked)
			{
                System.IO.StreamWriter objWrite = new System.IO.StreamWriter(Application.StartupPath + @"\TAOBAORELATE.txt", false);
                objWrite.Close();
			}
			else
			{
                if (System.IO.File.Exists(Application.StartupPath + @"\TAOBAORELATE.txt"))
			  System.IO.File.Delete(Application.StartupPath+@"\TAOBAORELATE.txt");
			}
		}
		void Option_Click(object sender, System.EventArgs e)
		{

		}

		void CaijiMode_CheckedChanged(object sender, System.EventArgs e) {
            if (this.checkBox7.Checked) {
                System.IO.StreamWriter objWrite = new System.IO.StreamWriter(Application.StartupPath + @"\CJM.txt", false);
                objWrite.Close();
            } else {
                if (System.IO.File.Exists(Application.StartupPath + @"\CJM.txt"))
                    System.IO.File.Delete(Application.StartupPath + @"\CJM.txt");
            }
		}
        void TmallShop_CheckedChanged(object sender, System.EventArgs e) {
            if (this.checkBox8.Checked) {
                System.IO.StreamWriter objWrite = new System.IO.StreamWriter(Application.StartupPath + @"\TMALLSHOP.txt", false);
                objWrite.Close();
            } else {
                if (System.IO.File.Exists(Application.StartupPath + @"\TMALLSHOP.txt"))
                    System.IO.File.Delete(Application.StartupPath + @"\TMALLSHOP.txt");
            }
		}
		void RealMatch_CheckedChanged(object sender, System.EventArgs e)
		{
            if (this.checkBox9.Checked) {
                System.IO.StreamWriter objWrite = new System.IO.StreamWriter(Application.StartupPath + @"\REALMATCH.txt", false);
                objWrite.Close();
            } else {
                if (System.IO.File.Exists(Application.StartupPath + @"\REALMATCH.txt"))
                    System.IO.File.Delete(Application.StartupPath + @"\REALMATCH.txt");
            }
		}
        void CaijiToImg_CheckedChanged(object sender, System.EventArgs e) {
            if (this.checkBox11.Checked) {
                System.IO.StreamWriter objWrite = new System.IO.StreamWriter(Application.StartupPath + @"\CaijiToImg.txt", false);
                objWrite.Close();
            } else {
                if (System.IO.File.Exists(Application.StartupPath + @"\CaijiToImg.txt"))
                    System.IO.File.Delete(Application.StartupPath + @"\CaijiToImg.txt");
            }
		}
		void Option2_Click(object sender, System.EventArgs e)
		{

		}
		void Option3_Click(object sender, System.EventArgs e)
		{

		}
        void ClearData_Click(object sender, System.EventArgs e) {
            this.tabControl1.SelectedTab = this.tabPage2;
            this.fPutLineForMsg("正在采集中写入数据库", 1);
            // The progress messages are shown while the delete runs, and the view switches tabs
            // before and after it.
            DataBase objDD = new DataBase(@"Data Source=copy.mdb");
            
            
            OleDbCommand selc = new OleDbCommand("delete from t_copy where 未发布<　彃MRAN) ");
            objDD.ExecuteCmdNonQuery(selc);
            this.fPutLineForMsg("采集写入完毕", 1);
            this.tabControl1.SelectedTab = this.tabPage1;
        }
        void ShopDescBgColor_CheckedChanged(object sender, System.EventArgs e) {
            if (this.checkBox12.Checked) {
                System.IO.StreamWriter objWrite = new System.IO.StreamWriter(Application.StartupPath + @"\USE_COPY_SHOPDESCBGCOLOR.txt", false);
                objWrite.Close();
            } else {
                if (System.IO.File.Exists(Application.StartupPath + @"\USE_COPY_SHOPDESCBGCOLOR.txt"))
                    System.IO.File.Delete(Application.StartupPath + @"\USE_COPY_SHOPDESCBGCOLOR.txt");
            }
		}
		/// <summary>
		/// Registration does network I/O, so it runs on its own thread to keep the form responsive.
		/// </summary>
		void Register_Click(object sender, System.EventArgs e)
		{
			System.Threading.Thread th=new System.Threading.Thread(new System.Threading.ThreadStart(this.RegisterUsers));
			th.Start();
		}
		/// <summary>
		/// Sends one request per t_option row and sorts the reply by its text. Replies containing
		/// "成功" are appended to 使用者.txt. Replies containing "申请过" are saved under the 使用者 folder,
		/// one file per 旺旺 value. Any other reply is saved to its own error HTML file, and a row
		/// whose request fails is logged.
		/// </summary>
		private void  RegisterUsers()
		{
			DataBase d = new DataBase();
			OleDbCommand cmd = new OleDbCommand("select 旺旺,QQ from t_option");
			d.Open();
			OleDbDataReader r = d.ExecuteCmd4Reader(cmd);

			while (r.Read())
			{
				// GetString throws on a DBNull field, so both columns must hold text in every row.
				string str1 = r.GetString(0);
				string str2 = r.GetString(1);
				// A failed request or write is logged for its row, and the next row goes on.
				try
				{
					System.Net.HttpWebRequest HttpWReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(@"http://service.example/yz.asp?ww=" + str1 + @"&last=0");

					System.Net.HttpWebResponse HttpWResp = (System.Net.HttpWebResponse)HttpWReq.GetResponse();
					System.IO.Stream myStream = HttpWResp.GetResponseStream();
					System.IO.StreamReader sr = new System.IO.StreamReader(myStream, System.Text.Encoding.UTF8);
					string strHTML = sr.ReadToEnd();

					sr.Close(); HttpWResp.Close();
					if (strHTML.IndexOf("成功")>=0)
					{
						System.IO.StreamWriter st = new System.IO.StreamWriter(System.Windows.Forms.Application.StartupPath + @"\使用者.txt", true, System.Text.Encoding.UTF8);
						st.WriteLine(str1+"-"+str2);
						st.Close();

	                    this.fPutLineForMsg("成功申请【" + str1 + "-" + str2 + "】用户", 1);
					} 
					else if(strHTML.IndexOf("申请过")>=0)
					{
						System.IO.StreamWriter st = new System.IO.StreamWriter(System.Windows.Forms.Application.StartupPath + @"\使用者\" +str1+ @".txt", false, System.Text.Encoding.UTF8);
						st.WriteLine(strHTML);
						st.Close();

	                    this.fPutLineForMsg("【" + str1 + "-" + str2 + "】用户已经申请过", 1);
					}
					else 
					{
						System.IO.StreamWriter st = new System.IO.StreamWriter(System.Windows.Forms.Application.StartupPath + @"\返回错误信息-" + str1 + @".html", false, System.Text.Encoding.UTF8);
						st.WriteLine(strHTML);
						st.Close();
	                    this.fPutLineForMsg("请稍后,【" + str1 + "-" + str2 + "】error出现问题", 1);
					}
				}
				catch (System.Exception ex)
				{
					this.fPutLineForMsg("请稍后,【" + str1 + "-" + str2 + "】" + ex.Message, 1);
				}
			}
			r.Close();
			d.Close();
		}
		void SearchRecommend_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.checkBox10.Checked)
			{
				System.IO.StreamWriter objWrite = new System.IO.StreamWriter(Application.StartupPath + @"\SearchRecommend.txt", false);
				objWrite.Close();
			}
			else
			{
				if(System.IO.File.Exists(Application.StartupPath + @"\SearchRecommend.txt"))
					System.IO.File.Delete(Application.StartupPath + @"\SearchRecommend.txt");
			}
		}
        /// <summary>
        /// This marker is reversed: the file exists while the box is unchecked.
        /// </summary>
        void PromotIcon_CheckedChanged(object sender, System.EventArgs e) {
            if (!this.checkBox13.Checked) {
                System.IO.StreamWriter objWrite = new System.IO.StreamWriter(Application.StartupPath + @"\USE_PromotIcon.txt", false);
                objWrite.Close();
            } else {
                if (System.IO.File.Exists(Application.StartupPath + @"\USE_PromotIcon.txt"))
                    System.IO.File.Delete(Application.StartupPath + @"\USE_PromotIcon.txt");
            }
		}
        void Option_Validating(object sender, CancelEventArgs e)
        {

        }
        void Option2_Validating(object sender, CancelEventArgs e)
        {

        }
	}
}

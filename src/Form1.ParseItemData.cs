using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Web;
namespace CopyPP
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example O'Neil
        /// becomes O''Neil. A null input is returned unchanged.
        /// </summary>
        private static string SqlValue(string s)
        {
            return s == null ? s : s.Replace("'", "''");
        }

        /// <summary>
        /// Splits page text into "$label$value" fields and matches each field against the rule
        /// tables. Returns three strings: kk[0] holds matched categories, kk[1] holds details and
        /// kk[2] holds plans. The state column of each field records how far it got, from 0
        /// (unmatched value) through 7.
        /// </summary>
        private string[] ParseItemData(string m, string sheetName, int mode)
        {
            pageData = "";
            // pageData is cleared on every call, so it only keeps a result when the text carries
            // one of these markers.
            if (m.IndexOf("actionValue")>=0 || m.IndexOf("data.data")>=0)
            {
                pageData = GetPageData(m);
            }
            // Non-breaking spaces are turned into plain spaces before matching, so values compare
            // equal to the table text.
            m = m.Replace("\u00A0", " ");
            int today=0;
            if (m.IndexOf("今天 ")>=0)
            {
                today=1;
                // today is set to 1 only here. The first rule-lookup pass (state 0 to 3) runs only
                // when it is 1.
                m=m.Replace("09-26","");
            }else if(sheetName.Equals("今日特价") && m.IndexOf("-")<0)
            {
            	m+=" ";
            }
            m=m.Replace("<del>","<");

            // strOK keeps a snapshot of the text before the label rewrites. The final "推广须知"
            // checks search this copy, not the changed m.
            string strOK=m.Substring(0);
            DataBase dba = new DataBase();
            OleDbCommand cmd = new OleDbCommand();

            try
            {
                cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"'";
                dba.Open();
                OleDbDataReader rd=dba.ExecuteCmd4Reader(cmd);
                int reb=0;
                // reb becomes 1 when the sheet already has rows. With 0, the rows for this sheet
                // are copied in from 宝贝.xls first.
                if(rd.Read()){
                	reb=1;
                }
                rd.Close();
                dba.Close();
                if(reb==0){
                	// These four copy statements must run in this order. Copy宝贝 runs after them
                	// and relies on the rows they copied.
                	cmd.CommandText = "SELECT * INTO 工作表格 IN '' 'Excel 8.0;hdr=yes;database=宝贝.xls' FROM [工作表格$] WHERE [工作表]='"+SqlValue(sheetName)+"'";
                	dba.ExecuteCmdNonQuery(cmd);
                	cmd.CommandText = "INSERT INTO [Excel 8.0;hdr=yes;database=宝贝.xls].[工作表格$] SELECT * FROM [工作表格$] WHERE [工作表]='"+SqlValue(sheetName)+"'";
    				dba.ExecuteCmdNonQuery(cmd);
    				cmd.CommandText = "SELECT * INTO [属性表格$] IN '' 'Excel 8.0;hdr=yes;database=宝贝.xls' FROM [属性表格$] WHERE [工作表]='"+SqlValue(sheetName)+"'";;
    				dba.ExecuteCmdNonQuery(cmd);
    				cmd.CommandText ="SELECT * INTO [新宝贝$] FROM [新宝贝$] IN '' 'Excel 8.0;hdr=yes;database=宝贝.xls' WHERE [工作表]='"+SqlValue(sheetName)+"' OR [宝贝标题]='"+SqlValue(sheetName)+"'";
    				dba.ExecuteCmdNonQuery(cmd);
    				
    				Copy宝贝();
                }
            }catch(Exception e1213)
            {
            	// A failure while seeding the tables is logged. Parsing still goes ahead, and
            	// later lookups simply find no rows.
            	fPutLineForMsg(e1213.Message,1);
            	try{
            	dba.Close();
                    }catch(Exception e213){
                    }
            }
            
            string[] kk=new string[]{"","",""};
            int gh=0;
            // The spaced form of the title label is collapsed so the "$宝贝标题" search below can find
            // it.
            m=m.Replace("宝贝  标  题","宝贝标题");
             gh=111;
            int intMCount=CountItems(m);
            gh=110;
            // bbArray has one slot per counted item. ge is the next free slot, and every later
            // loop only reads indexes below ge.
            string[][] bbArray = new string[intMCount][];
            int ge=0;
            try{
            int imId=m.IndexOf("$宝贝标题");
            gh=1;
            // The loop continues while the marker is found past index 0. A marker at index 0 is
            // never processed, and neither is a missing one.
            while (imId > 0)
            {
                m = m.Substring(imId);
                // The text is consumed forward: m is cut past the next '$'. mData is the part up
                // to the '$' after the next one, which holds "label$value".
                gh=2;m= m.Substring(m.IndexOf("$")+1);
                gh=3;
                string mData = m.Substring(0, m.IndexOf("$", m.IndexOf("$")+1));
                gh=4;
                int imId0 = mData.IndexOf("$");
                gh=5;
                string m0 = mData.Substring(0, imId0).Trim();
                gh=6;
                string m1 = mData.Substring(imId0+1).Replace("%", "").Trim();
                gh=7;
                if(m1.StartsWith("cs"))
                {
                	// A value that starts with "cs" loses its first six characters. A value
                	// shorter than six characters throws here, and the outer catch logs it with
                	// gh=7.
                	m1=m1.Substring(6);
                }
                gh=8;
                if (sheetName.Equals("宝贝总数") && m0.IndexOf("合计")>=0)
                {
                    // Skipped fields move imId to the next bare '$' and not to "$宝贝标题". The next
                    // pass then starts from whatever field comes after it.
                    imId = m.IndexOf("$");
                    continue;
                }
                if (mode == 1)
                {
                    // In mode 1 these labels are dropped. The two 7-day counts are dropped only
                    // while checkBox1 is unchecked.
                    if (m0.Equals("今日降价") || m0.Equals("即将下架") || (!checkBox1.Checked && (m0.Equals("7日收藏") || m0.Equals("7日售出"))) || (m0.Equals("7日收入") || m0.Equals("7日推广费")))
                    {
                    gh=10;
                        imId = m.IndexOf("$");
                        continue;
                    }
                }
                if (sheetName.Equals("推广须知") && m0.IndexOf("出价")>=0)
                {
                gh=11;
                    // "出价" and "商家自编号" fields are not stored, so ge does not grow for them.
                    imId = m.IndexOf("$");
                }else if (m0.IndexOf("商家自编号")>=0)
                {
                gh=12;
                    imId = m.IndexOf("$");
                }
                else
                {
                gh=13;
                    if (m0.IndexOf("<table>")>= 0)
                    {
                        m1 = m1.Replace("<table>", "").Replace("<tr>", "").Trim();
                    }
                    else
                    {
                        m1 = m1.Replace("<table><tr>", "").Trim();
                    }
                    gh=14;
                    // Each entry holds three slots: [0] is the label, [1] is the cleaned value and
                    // [2] is the state code as a string.
                    bbArray[ge]=new string[3];
                    bbArray[ge][0] = m0.Replace("※", "");
                    gh=20;
                    bbArray[ge][1]=FormatValue(m1.Replace("&nbsp;&nbsp;&nbsp;", " ").Replace("</td><td>", " ").Replace("<tr>", " ")).Replace("&nbsp;", "").Replace("&nbsp", "");
                    gh=21;
                    // Any value still holding a closing anchor tag is blanked, whichever branch is
                    // taken.
                    if (bbArray[ge][1].IndexOf("</a")>= 0)
                    {
                        if (bbArray[ge][1] == "</a>")
                        {
                            bbArray[ge][1] = "";
                        }
                        else
                        {
                            bbArray[ge][1] = "";
                        }
                    }
                    gh=150;
                    if (sheetName.Equals("新宝贝"))
                    {
                        if (bbArray[ge][0].IndexOf("基本信息")>= 0 && bbArray[ge][1].Equals("基本信息"))
                        {
                            bbArray[ge][1] = ("基本信息*");
                        }
                    }
                    else if(sheetName.Equals("推广须知") || sheetName.Equals("搜索优化"))
                    {
                        if (bbArray[ge][0].IndexOf("http://www.taobao.com/go/chn/tbk_app/selepreview.php")>= 0)
                        {
                            bbArray[ge][0] = bbArray[ge][0].Replace("http://www.taobao.com/go/chn/tbk_app/selepreview.php", "");
                        }else if (bbArray[ge][0].IndexOf(".asp")>= 0)
                        {
                            bbArray[ge][1] = bbArray[ge][1] + ".asp";
                        }
                    }
                    gh=15;
                    // State starts at "0" for a non-empty value and "1" for an empty one. On the
                    // "工作表格" sheet an empty value becomes "4" and also adds ☆ to kk[0].
                    if(bbArray[ge][1].Length>0)
                    {
                        bbArray[ge][2] = "0";
                    }else{
                        bbArray[ge][2] = "1";
                    }
                    gh=16;
                    if (sheetName.Equals("工作表格")){
                    	if(bbArray[ge][1].Trim().Equals("")){
                       		kk[0]+=("☆");
                    		bbArray[ge][2] = "4";
                		}
                    }else if (sheetName.Equals("宝贝总数") && bbArray[ge][0].IndexOf("速卖通") >= 0)
                    {
                        bbArray[ge][1] += ("小时");
                    }else if (sheetName.Equals("机会宝贝原因") || sheetName.Equals("出售中宝贝原因") || sheetName.Equals("闲置宝贝原因") || sheetName.Equals("24小时已下架"))
                    {
                        if(bbArray[ge][0].IndexOf("计划禁限状态")>=0)
                        {
                            bbArray[ge][1] += ("原因");
                            bbArray[ge][1]=bbArray[ge][1].Replace("计划不足","").Replace("计划情况","");
                        }
                    }
                    
                    gh=17;
                    if (bbArray[ge][0].IndexOf("卖家服务") >= 0)
                    {
                        bbArray[ge][0] = "开通卖家服务";
                    }
                    else if (bbArray[ge][0].IndexOf("品牌设置") >= 0)
                    {
                    gh=18;
                        bbArray[ge][0] = "指数品牌共享";
                        if (bbArray[ge][1].IndexOf("元)")>0)
                        {
                            bbArray[ge][1] = bbArray[ge][1].Substring(0, bbArray[ge][1].IndexOf("元)"));
                        }
                    }
                    else if (bbArray[ge][0].IndexOf("一肆零柒贰伍捌") > 0)
                    {
                    gh=19;
                        if (bbArray[ge][1].IndexOf("(安全")>0)
                        {
                            bbArray[ge][1] = bbArray[ge][1].Replace("(安全", "");
                        }
                    }
                    ge++;
                gh=9;
                    // Only stored fields search for the next title marker. This is what ends the
                    // loop once none remain.
                    imId = m.IndexOf("$宝贝标题");
                }
            }
            gh=1000;
            string strBBC="";
            for (int gg = 0; gg < ge; gg++)
            {
                // Pass 1, which runs only when today is 1. A value with a rule in 属性表格 is promoted
                // from 0 to 3 and adds the rule to kk[0], kk[1] and kk[2].
                if (bbArray[gg][2].Equals("0") && today==1)
                {
                    dba.Open();
                    cmd.CommandText = "SELECT 属性原则 FROM 属性表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 宝贝标题='"+SqlValue(bbArray[gg][0])+"'";
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        kk[0] += (rd.GetString(0)+" ");
                        kk[2] += (rd.GetString(0) + "☆");
                        kk[1] += bbArray[gg][1]+"☆";
                        bbArray[gg][2] = "3";
                        rd.Close();
                        dba.Close();
                    }else{
                        rd.Close();
                        dba.Close();
                    }

                }
            }
            gh=2000;
            string strGO="http://bao.taobao.com/go/chn/bsp/item_detail.php?id=";
            string strGO0="http://item.taobao.com/auction/item_detail_0_p.jhtml?id=";
            for (int gg = 0; gg < ge; gg++)
            {
                if (bbArray[gg][2].Equals("0"))
                {
                    // strGO starts with another host, so the first branch never runs on entry. The
                    // else branch sets strGO to "0" after the first query, which changes the
                    // exclusions used for later fields.
                    if(strGO.StartsWith("http://dc.taobao.com"))
                    {
                        cmd.CommandText = "SELECT bboss_user_id,商旺url FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 宝贝标题='"+SqlValue(bbArray[gg][0])+"' AND sheetUploadTime='"+SqlValue(bbArray[gg][1])+"' ORDER BY sheetUploadTime DESC";
                    }
                    else
                    {
                        cmd.CommandText = "SELECT bboss_user_id,商旺url FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 宝贝标题='"+SqlValue(bbArray[gg][0])+"' AND sheetUploadTime='"+SqlValue(bbArray[gg][1])+"' AND 工作表='"+SqlValue(sheetName)+"' AND 商旺url<>'"+SqlValue(strGO0)+"' AND bboss_user_id<>'"+SqlValue(strGO)+"' ORDER BY sheetUploadTime DESC";
                        strGO = "0";
                    }
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        // The first "线上个性化活动" row seen while strGO is "0" replaces both exclusion
                        // values for the rest of the loop.
                        if (rd.GetString(0).Equals("线上个性化活动") && strGO.Equals("0"))
                        {
                            strGO = rd.GetString(1);
                            strGO0 = rd.GetString(0);
                        }
                        kk[0] += rd.GetString(0) + "=" + rd.GetString(1) + " ";
                        bbArray[gg][2] = "1";
                    }
                    rd.Close();
                    dba.Close();
                }
            }
            gh=3000;
            for (int gg = 0; gg < ge; gg++)
            {
                if (bbArray[gg][2].Equals("1"))
                {
                    cmd.CommandText = ("SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(bbArray[gg][0]) + "' AND sheetUploadTime='" + SqlValue(bbArray[gg][1]) + "'");
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        kk[0] += rd.GetString(0) + "=" + rd.GetString(1) + " ";
                        // From here on, a match promotes a state-1 field to 2 only when its value
                        // has no space. Values with spaces stay at 1 for the next passes.
                        if (bbArray[gg][1].IndexOf(" ")<0)
                        {
                            bbArray[gg][2] = "2";
                        }
                    }
                    rd.Close();
                    dba.Close();
                }
            }
            gh=3001;
            for (int gg = 0; gg < ge; gg++)
            {
                if (bbArray[gg][2].Equals("1"))
                {
                    cmd.CommandText = ("SELECT * FROM 属性表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(bbArray[gg][0]) + "' AND sheetUploadTime='" + SqlValue(bbArray[gg][1]) + "'");
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        kk[0] += rd.GetString(0) + "=" + rd.GetString(1) + " ";
                        if (bbArray[gg][1].IndexOf(" ")<0)
                        {
                            bbArray[gg][2] = "2";
                        }
                    }
                    rd.Close();
                    dba.Close();
                }
            }
            gh=4000;gh=6000;gh=5000;gh=7000;
            for (int gg = 0; gg < ge; gg++)
            {
                if (bbArray[gg][2].Equals("1"))
                {
                    // This lookup matches the value, not the label, against 宝贝标题.
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 宝贝标题='"+SqlValue(bbArray[gg][1])+"'";
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        kk[0] += (rd.GetString(0)+ "=" + rd.GetString(1) + " ");
                        bbArray[gg][2] = "2";
                    }
                    rd.Close();
                    dba.Close();
                }

            }
            gh=8000;gh=9000;
            for (int gg = 0; gg < ge; gg++)
            {
                // A value holding '?' is split on it, and each part is tried as an upload time.
                // For example "a?b" queries "a" and then "b".
                if (bbArray[gg][2].Equals("2") && bbArray[gg][1].IndexOf("?")>0)
                {
                    string[] sh1 = Regex.Split(bbArray[gg][1], "\\?", RegexOptions.IgnoreCase);
                    foreach(string s1 in sh1){
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(bbArray[gg][0]) + "' AND sheetUploadTime='"+SqlValue(s1.Trim())+"'";
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        kk[0] += (rd.GetString(0)+ "=" + rd.GetString(1) + " ");
                        bbArray[gg][2] = "2";
                    }
                    rd.Close();
                    dba.Close();
                    }
                }
            }
            gh=10000;
            for (int gg = 0; gg < ge; gg++)
            {
                if (bbArray[gg][2].Equals("2") && bbArray[gg][1].IndexOf("-")>0)
                {
                    string[] sh1 = Regex.Split(bbArray[gg][1], "-", RegexOptions.IgnoreCase);
                    foreach(string s1 in sh1){
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(s1.Trim()) + "'";
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        kk[0] += (rd.GetString(0)+ "=" + rd.GetString(1) + " ");
                        // A value holding '-' is split, and each part is looked up as a title. The
                        // state is set to 2 whether or not the lookup matches.
                        bbArray[gg][2] = "2";
                    }
                    bbArray[gg][2] = "2";
                    rd.Close();
                    dba.Close();
                    }
                }
            }
            gh=11000;
            gh=12000;
            int sg=0;
            for (int gg = 0; gg < ge; gg++)
            {
                // For each state-2 field, its plan name (strBBC) is read. Plans other than "方案 2"
                // then search every field for a row of that plan.
                if (bbArray[gg][2].Equals("2"))
                {
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(bbArray[gg][0])+"'";
                    dba.Open();fPutLineForMsg(cmd.CommandText,3);

                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        strBBC = rd.GetString(0);
                        rd.Close();
                        dba.Close();
                        if (!strBBC.Equals("方案 2"))
                        {
                            string gridView0 = "";
                            string mtime="";
                    for (int hh = 0; hh < ge; hh++)
                    {
                        cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 方案='" + SqlValue(strBBC) + "' AND 宝贝标题='" + SqlValue(bbArray[hh][0]) + "' AND sheetUploadTime='" + SqlValue(bbArray[hh][1]) + "' ORDER BY sheetUploadTime DESC";
                        dba.Open();fPutLineForMsg(cmd.CommandText,3);

                        OleDbDataReader rd0 = dba.ExecuteCmd4Reader(cmd);
                        if (rd0.Read())
                        {
                            // The first field whose label and value both match the plan is marked
                            // 4, and its row and value are kept.
                            gridView0 = rd0.GetString(0);mtime=bbArray[hh][1];
                            rd0.Close();
                            dba.Close();
                            bbArray[hh][2] = "4";
                            break;
                        }
                        rd0.Close();
                        dba.Close();
                    }
                    // When nothing matched exactly, the lookup falls back to matching the label
                    // only. The field is marked 5, and gridView0 is set to "*" for the next query.
                    if (gridView0.Length < 1)
                    {
                        gridView0 = "*";
                        for (int hh = 0; hh < ge; hh++)
                        {
                            cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 方案='" + SqlValue(strBBC) +"' AND 宝贝标题='" +SqlValue(bbArray[hh][0]) +"'";
                            dba.Open();fPutLineForMsg(cmd.CommandText,3);

                            OleDbDataReader rd0 = dba.ExecuteCmd4Reader(cmd);
                            if (rd0.Read())
                            {
                                 mtime=bbArray[hh][1];
                                rd0.Close();
                                dba.Close();
                                bbArray[hh][2] = "5";
                                break;
                            }
                            rd0.Close();
                            dba.Close();
                        }
                    }
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 方案<>'" + SqlValue(strBBC) + "' AND 宝贝属性='" + SqlValue(gridView0) + "' AND 宝贝标题='" + SqlValue(bbArray[gg][0]) +"' ORDER BY 日期 DESC";
                    dba.Open();fPutLineForMsg(cmd.CommandText,3);

                    OleDbDataReader rd1 = dba.ExecuteCmd4Reader(cmd);
                    string strPlan;
                    if (rd1.Read())
                    {
                        strPlan = rd1.GetString(0);
                    }else{
                        strPlan="";
                    }
                     rd1.Close();
                     dba.Close();
                     kk[0] += (strPlan+" ");
                     // sg makes sure each call adds at most one plan name to kk[2] in this pass.
                     if (kk[2].Length < 1 && sg == 0)
                     {
                         kk[2] = "☆" + strBBC;
                         sg = 1;
                     }
                     else if (kk[2].IndexOf("☆" + strBBC) < 0 && kk[2].IndexOf("方案 2") < 0 && sg == 0)
                     {
                         fPutLineForMsg("kk2:" + kk[2], 3);
                         kk[2] += "☆" + strBBC + "☆";
                         fPutLineForMsg("kk2:" + kk[2], 3);
                         sg = 1;
                     }
                     fPutLineForMsg("kk1:" + kk[1], 3);
                     // mtime is added to kk[1] only when it is not already there followed by ☆, a
                     // comma or a semicolon.
                     if (kk[1].IndexOf("☆" + mtime + "☆") < 0 && kk[1].IndexOf("☆" + mtime + ",") < 0 && kk[1].IndexOf("☆" + mtime + ";") < 0)
                     {
                         kk[1] += "☆" + mtime + "☆";
                         fPutLineForMsg("kk1:" + kk[1], 3);
                     }
                     fPutLineForMsg("kk1:" + kk[1], 3);
                     kk[1] = kk[1].TrimEnd(new char[]{',',';'}) + "☆" + FormatValue(bbArray[gg][0]) + "," + FormatValue(bbArray[gg][1]) + "☆";
                     fPutLineForMsg("kk1:" + kk[1], 3);
                     // State 6 marks fields given a plan here. The next loop looks these up by id,
                     // using the label as the parameter.
                     bbArray[gg][2] = "6";
                        }
                    }
                    else
                    {
                        rd.Close();
                        dba.Close();
                    }
                }
            }
            for(int gg=0;gg<ge;gg++)
            {
                if (bbArray[gg][2].Equals("6"))
                {
                    // This is the only parameterised query. The parameters are cleared before and
                    // after it so that later string-built commands carry none.
                    cmd.CommandText ="SELECT * FROM 工作表格 WHERE id=?";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", bbArray[gg][0]);
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    cmd.Parameters.Clear();
                    if (rd.Read())
                    {
                        String strOK0 = rd.GetString(0);
                        String strOK1 = rd.GetString(1);
                        String strOK2 = rd.GetString(2);
                        rd.Close();
                        dba.Close();
                        kk[0] += strOK0 + " ";
                        if (strOK1.Equals("物流主题"))
                        {
                            if (bbArray[gg][0].IndexOf("运费") >= 0)
                            {
                                // On a logistics row, freight values are put in front of kk[1] and
                                // all other values are appended.
                                kk[1] = "☆" + FormatValue(bbArray[gg][1]) + kk[1].TrimEnd(new char[]{';',','});
                            }
                            else
                            {
                                kk[1] = kk[1].TrimEnd(new char[]{';',','}) + "☆" + FormatValue(bbArray[gg][1]) + "☆";
                            }
                            if (!strOK0.Equals("方案 2"))
                            {
                                kk[2] = kk[2].TrimEnd(new char[]{';',','}) + "☆" + strOK0 + "☆";
                            }
                        }
                        else
                        {
                            DataBase dba0 = new DataBase();
                            OleDbCommand cmd0 = new OleDbCommand("SELECT * FROM 属性表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND (属性原则='" + SqlValue(strOK2) + "' OR 宝贝标题='" + SqlValue(strOK2) + "')");
                            string strInfo = "";
                            dba0.Open();
                            OleDbDataReader rd0 = dba0.ExecuteCmd4Reader(cmd0);
                            if (rd0.Read())
                            {
                                strInfo = rd0.GetString(0) + "=";
                            }
                            rd0.Close();
                            dba0.Close();
                            kk[1] = kk[1].TrimEnd(new char[]{';',','}) + "☆" + strInfo + FormatValue(bbArray[gg][0]) + "," + FormatValue(bbArray[gg][1]) + "☆";
                            // strBBC here is the last plan read in the earlier loop, not a value
                            // from this row.
                            if (!strBBC.Equals("方案 2"))
                            {
                                if (kk[2].Length < 1)
                                {
                                    kk[2] = "☆" + kk[2] + strBBC;
                                }
                                else
                                {
                                    kk[2] += strBBC + "☆";
                                }
                            }
                        }
                        bbArray[gg][2] = "3";
                    }
                    else
                    {
                        rd.Close();
                        dba.Close();
                    }
                }
            }
            gh=13000;
            gh=14000;
            for (int gg = 0; gg < ge; gg++)
            {
                // Fields still at state 1 are finished here. 宝贝状态 flags an error (state 3), 备注 is
                // appended as-is, and all others become 7.
                if (bbArray[gg][2].Equals("1"))
                {
                    if (bbArray[gg][0].Equals("宝贝状态"))
                    {
                        if (kk[2].Length > 1)
                        {
                            kk[0] += "☆宝贝状态异常☆";
                            kk[2] += "☆宝贝状态☆";
                            kk[1] += bbArray[gg][0] + "=" + bbArray[gg][1] + "☆";
                            bbArray[gg][2] = "3";
                        }
                        else
                        {
                            kk[0] += "☆宝贝状态异常☆";
                            kk[2] += "☆宝贝状态☆";
                            kk[1] += bbArray[gg][1] + "☆";
                            bbArray[gg][2] = "3";
                        }
                    }
                    else if (bbArray[gg][0].Equals("备注"))
                    {
                        kk[1] = kk[1].TrimEnd(new char[]{','}) + "☆" + bbArray[gg][0] + "=" + bbArray[gg][1];
                    }
                    else
                    {
                        bbArray[gg][2] = "7";
                    }
                }
            }
            }catch(Exception e1)
            {
                // gh records the last step reached. It is written in front of the message so the
                // log shows where parsing stopped. A lookup that failed leaves dba open, so it is
                // closed here.
                fPutLineForMsg(""+gh.ToString()+e1.Message,1);
                dba.Close();
            }
            if (sheetName.Equals("推广须知"))
            {
                if (strOK.IndexOf("淘宝网") < 0)
                {
                    kk[0] = "淘宝网☆" + kk[0];
                }

                if (strOK.IndexOf("可以") < 0)
                {
                    kk[0] += "可以☆";
                }
            }
            // kk[1] and kk[2] always leave this method starting with ☆, with trailing commas and
            // semicolons removed.
            if (!kk[1].StartsWith("☆"))
            {
                kk[1]="☆"+kk[1];
            }
            if (!kk[2].StartsWith("☆"))
            {
                kk[2]="☆"+kk[2];
            }
            kk[1]=kk[1].TrimEnd(new char[]{','});
            kk[2]=kk[2].TrimEnd(new char[]{','});
            kk[1]=kk[1].TrimEnd(new char[]{';'});
            kk[2]=kk[2].TrimEnd(new char[]{';'});
            {
            	if(sheetName.Equals("营销日志") && kk[2].Equals("☆☆④方案执行日志=已成功保存①")){
                	kk[2]="☆☆方案执行日志=已成功保存方案【企划】①";
                	// This assumes kk[1] contains ◆. Without one, LastIndexOf returns -1 and
                	// Substring throws outside any catch.
                	string ss4=kk[1].Substring(kk[1].LastIndexOf("◆"));
                	kk[1]=ss4+kk[1].Substring(0,kk[1].LastIndexOf("◆")).TrimStart(new char[]{','});
            	}
            	if(kk[2].IndexOf("三扩F2扩现")>=0 && kk[0].IndexOf("☆三扩F1%非所有问题☆")<0)
            	{
            		kk[0]="☆三扩F1%非所有问题☆"+kk[0];
            	}
                if(kk[2].StartsWith("☆☆倾向性或诱导性词语") && kk[2].EndsWith("☆☆"))
                {
            		// This trims six characters, which removes the last six characters of the
            		// text.
            		kk[2]=kk[2].Substring(0,kk[2].Length-6);
            	}
            	if(kk[2].EndsWith("☆☆") && kk[2].IndexOf("☆☆☆")>0)
            	{
            		kk[2]="☆☆"+kk[2].Substring(0,kk[2].Length-6);
            	}

            if (sheetName.Equals("出售中宝贝"))
            {
                if (kk[0].IndexOf("☆宝贝分数低☆")<0)
                {
                    kk[0] = ("☆宝贝分数低☆"+kk[0]);
                }
            }
            else if (sheetName.Equals("机会宝贝"))
            {
                if (kk[0].IndexOf("☆宝贝分数低☆")<0)
                {
                    kk[0] = ("☆宝贝分数低☆"+kk[0]);
                }
            }
            else if (sheetName.Equals("闲置宝贝"))
            {
                if (kk[0].IndexOf("☆宝贝分数低☆")<0)
                {
                    kk[0] = ("☆宝贝分数低☆"+kk[0]);
                }
            }
            else  if (sheetName.Equals("今日特价"))
            {
                if (kk[0].IndexOf("☆广告类禁忌词☆")<0)
                {
                    kk[0] = ("☆广告类禁忌词☆"+kk[0]);
                }
            }
            else  if (sheetName.Equals("宝贝总数") && kk[1].IndexOf("◆◆◆")>0 && kk[2].Length<3)
            {
                // This block runs only when kk[1] has "◆◆◆" after its first character and kk[2] is
                // shorter than three characters. It rebuilds kk[2] from the forced-upgrade field.
                for (int gg = 0; gg < ge; gg++)
                {
                    if (bbArray[gg][0].Equals("强制提升成中级版状态"))
                    {
                        kk[2] = "☆倾向性或诱导性词语=初级版状态=强制提升成中级版状态=☆";
                        cmd.CommandText = "SELECT * FROM 属性表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题 IN (SELECT 宝贝标题 FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "') AND 宝贝标题='" + SqlValue(bbArray[gg][0]) + "' AND 属性原则='" + SqlValue(bbArray[gg][1]) + "'";
                        dba.Open();
                        OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                        if (rd.Read())
                        {
                            string strName = rd.GetString(0);
                            kk[1] = "☆" + bbArray[gg][1] + "=" + kk[1].TrimStart(new char[]{','});
                            kk[0] += strName + "☆" + strName + " ";
                        }
                        else if (bbArray[gg][1].Equals("初级版状态"))
                        {
                            kk[1] = "☆" + kk[1].TrimStart(new char[]{','});
                            kk[0] += "☆倾向性或诱导性词语☆";
                        }
                        else
                        {
                            kk[1] = "☆" + bbArray[gg][1] + "=" + kk[1].TrimStart(new char[]{','});
                            kk[0] += "☆强制提升成中级版状态☆";
                        }
                        rd.Close();
                        dba.Close();
                    }
                }
            }else if (sheetName.Equals("搜索优先级"))
            {
                if (kk[0].IndexOf("☆精确匹配原则☆")<0)
                {
                    kk[0] = ("☆精确匹配原则☆"+kk[0]);
                }
            }
            }

            return kk;
        }
    }
}

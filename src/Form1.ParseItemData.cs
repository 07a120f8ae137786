/*
 * Splits scraped page text into "$label$value" fields and classifies each one against rule rows
 * held in spreadsheet-backed tables reached through OleDb. ParseItemData first seeds this sheet's
 * rows into 工作表格, 属性表格 and 新宝贝 when 工作表格 has none for it. It then cuts the text into a jagged
 * array of label, value and state strings. A chain of lookup passes follows: each pass reads only
 * fields whose state holds one digit and moves matches to a later digit, so the passes depend on
 * running in this order. Every pass appends to the same three result strings, and sheet-specific
 * rules reshape them before they are returned.
 */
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
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, for example
        /// ab'c becomes ab''c. A null value passes through unchanged. Every string placed into the
        /// command text in this method goes through here.
        /// </summary>
        private static string SqlValue(string s)
        {
            return s == null ? s : s.Replace("'", "''");
        }

        /// <summary>
        /// Splits page text into "$label$value" fields and matches each field against the rule
        /// tables. Returns three strings: results[0] holds matched categories, results[1] holds details and
        /// results[2] holds plans. The state column of each field records how far it got, from 0
        /// (unmatched value) through 7.
        /// </summary>
        private string[] ParseItemData(string m, string sheetName, int mode)
        {
            // pageData is a shared field. It is reset on every call so text without either marker
            // does not keep the previous call's page data.
            pageData = "";
            if (m.IndexOf("actionValue")>=0 || m.IndexOf("data.data")>=0)
            {
                pageData = GetPageData(m);
            }
            // Non-breaking spaces become plain spaces before any searching, so the IndexOf(" ")
            // tests in the lookup passes see them as spaces.
            m = m.Replace("\u00A0", " ");
            // today becomes 1 only when the text holds "今天" followed by a space. It gates the 属性表格
            // pass that moves fields from state 0 to state 3.
            int today=0;
            if (m.IndexOf("今天 ")>=0)
            {
                today=1;
                m=m.Replace("09-26","");
            }else if(sheetName.Equals("今日特价") && m.IndexOf("-")<0)
            {
            	// This branch runs only when today stayed 0, because it is the else of the "今天 "
            	// test.
            	m+=" ";
            }
            m=m.Replace("<del>","<");

            // originalText keeps a snapshot of the text before the label rewrites. The final "推广须知"
            // checks search this copy, not the changed m.
            string originalText=m;
            // dba and cmd are shared by the seeding step and every lookup pass. Each lookup sets
            // cmd.CommandText and opens and closes dba around a single reader, so at most one
            // reader is open on dba at a time.
            DataBase dba = new DataBase();
            OleDbCommand cmd = new OleDbCommand();

            try
            {
                // Only whether a row exists is used here; no column of the row is read.
                cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"'";
                dba.Open();
                OleDbDataReader rd=dba.ExecuteCmd4Reader(cmd);
                int sheetHasRows=0;
                // sheetHasRows becomes 1 when the sheet already has rows. With 0, the rows for this sheet
                // are copied in from 宝贝.xls first.
                if(rd.Read()){
                	sheetHasRows=1;
                }
                rd.Close();
                dba.Close();
                // The four statements below run in order, each filtered by this sheet name. An
                // exception in any of them skips the rest and Copy宝贝, and control goes to the
                // catch below. The last statement also takes 新宝贝 rows whose 宝贝标题 equals the sheet
                // name.
                if(sheetHasRows==0){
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
            	// The inner try around Close swallows any error, so logging a seeding failure
            	// never stops parsing.
            	try{
            	dba.Close();
                    }catch(Exception e213){
                    }
            }
            
            // All three results start as empty strings, so every later += appends to text and
            // never to null.
            string[] results=new string[]{"","",""};
            int parseStep=0;
            // The spaced-out label is rewritten before the marker search, so the "$宝贝标题" lookup
            // below can find it.
            m=m.Replace("宝贝  标  题","宝贝标题");
             parseStep=111;
            // The array is sized once from this count. Storing more fields than maxFieldCount
            // would throw inside the try below and be logged with the parseStep current at that
            // moment.
            int maxFieldCount=CountItems(m);
            parseStep=110;
            // itemFields has one slot per counted item. fieldCount is the next free slot, and every later
            // loop only reads indexes below fieldCount.
            string[][] itemFields = new string[maxFieldCount][];
            int fieldCount=0;
            // This try covers the field split and every lookup pass. The sheet-specific rules
            // after its catch still run on whatever the results hold at that point.
            try{
            int markerPos=m.IndexOf("$宝贝标题");
            parseStep=1;
            // The loop needs the marker after index 0. A marker at index 0, or none at all
            // (IndexOf returns -1), ends it before any field is read.
            while (markerPos > 0)
            {
                m = m.Substring(markerPos);
                // The text is consumed forward: m is cut past the next '$'. fieldText is the part up
                // to the '$' after the next one, which holds "label$value".
                parseStep=2;m= m.Substring(m.IndexOf("$")+1);
                parseStep=3;
                // Worked example: with m = "$宝贝标题$A$价格$9$", the cut past the first '$' leaves
                // "宝贝标题$A$价格$9$", and fieldText becomes "宝贝标题$A". If no second '$' follows,
                // IndexOf returns -1 and Substring throws, which the outer catch logs with
                // parseStep 3.
                string fieldText = m.Substring(0, m.IndexOf("$", m.IndexOf("$")+1));
                parseStep=4;
                int separatorPos = fieldText.IndexOf("$");
                parseStep=5;
                string fieldLabel = fieldText.Substring(0, separatorPos).Trim();
                parseStep=6;
                // Percent signs are removed from the value before trimming, so "15%" is stored as
                // "15".
                string fieldValue = fieldText.Substring(separatorPos+1).Replace("%", "").Trim();
                parseStep=7;
                if(fieldValue.StartsWith("cs"))
                {
                	// A value that starts with "cs" loses its first six characters. A value
                	// shorter than six characters throws here, and the outer catch logs it with
                	// parseStep=7.
                	fieldValue=fieldValue.Substring(6);
                }
                parseStep=8;
                if (sheetName.Equals("宝贝总数") && fieldLabel.IndexOf("合计")>=0)
                {
                    // Skipped fields move markerPos to the next bare '$' and not to "$宝贝标题". The next
                    // pass then starts from whatever field comes after it.
                    markerPos = m.IndexOf("$");
                    continue;
                }
                if (mode == 1)
                {
                    // In mode 1 these labels are dropped without being stored. "7日收藏" and "7日售出"
                    // are dropped only while checkBox1 is unchecked; the others are dropped either
                    // way.
                    if (fieldLabel.Equals("今日降价") || fieldLabel.Equals("即将下架") || (!checkBox1.Checked && (fieldLabel.Equals("7日收藏") || fieldLabel.Equals("7日售出"))) || (fieldLabel.Equals("7日收入") || fieldLabel.Equals("7日推广费")))
                    {
                    parseStep=10;
                        markerPos = m.IndexOf("$");
                        continue;
                    }
                }
                if (sheetName.Equals("推广须知") && fieldLabel.IndexOf("出价")>=0)
                {
                parseStep=11;
                    // "出价" and "商家自编号" fields are not stored, so fieldCount does not grow for them.
                    markerPos = m.IndexOf("$");
                }else if (fieldLabel.IndexOf("商家自编号")>=0)
                {
                parseStep=12;
                    markerPos = m.IndexOf("$");
                }
                else
                {
                parseStep=13;
                    // The test is on the label, not the value. When the label holds "<table>", the
                    // two tags are stripped from the value separately; otherwise only the joined
                    // "<table><tr>" pair is removed.
                    if (fieldLabel.IndexOf("<table>")>= 0)
                    {
                        fieldValue = fieldValue.Replace("<table>", "").Replace("<tr>", "").Trim();
                    }
                    else
                    {
                        fieldValue = fieldValue.Replace("<table><tr>", "").Trim();
                    }
                    parseStep=14;
                    itemFields[fieldCount]=new string[3];
                    itemFields[fieldCount][0] = fieldLabel.Replace("※", "");
                    parseStep=20;
                    // Triple &nbsp; and the cell and row tags become spaces before FormatValue
                    // runs. Afterwards the full "&nbsp;" is removed before the bare "&nbsp", so no
                    // stray ';' is left behind.
                    itemFields[fieldCount][1]=FormatValue(fieldValue.Replace("&nbsp;&nbsp;&nbsp;", " ").Replace("</td><td>", " ").Replace("<tr>", " ")).Replace("&nbsp;", "").Replace("&nbsp", "");
                    parseStep=21;
                    // Any value that still contains "</a" is emptied by both branches, so its
                    // state below starts at 1.
                    if (itemFields[fieldCount][1].IndexOf("</a")>= 0)
                    {
                        if (itemFields[fieldCount][1] == "</a>")
                        {
                            itemFields[fieldCount][1] = "";
                        }
                        else
                        {
                            itemFields[fieldCount][1] = "";
                        }
                    }
                    parseStep=150;
                    // These per-sheet rewrites run after the value is cleaned and before its state
                    // is chosen.
                    if (sheetName.Equals("新宝贝"))
                    {
                        // On "新宝贝", a 基本信息 field whose value equals its own title gets a trailing
                        // '*'.
                        if (itemFields[fieldCount][0].IndexOf("基本信息")>= 0 && itemFields[fieldCount][1].Equals("基本信息"))
                        {
                            itemFields[fieldCount][1] = ("基本信息*");
                        }
                    }
                    else if(sheetName.Equals("推广须知") || sheetName.Equals("搜索优化"))
                    {
                        // On these two sheets a label holding the fixed address loses that text.
                        // Otherwise, a label containing ".asp" makes ".asp" be appended to the
                        // value.
                        if (itemFields[fieldCount][0].IndexOf("http://www.taobao.com/go/chn/tbk_app/selepreview.php")>= 0)
                        {
                            itemFields[fieldCount][0] = itemFields[fieldCount][0].Replace("http://www.taobao.com/go/chn/tbk_app/selepreview.php", "");
                        }else if (itemFields[fieldCount][0].IndexOf(".asp")>= 0)
                        {
                            itemFields[fieldCount][1] = itemFields[fieldCount][1] + ".asp";
                        }
                    }
                    parseStep=15;
                    // State starts at "0" for a non-empty value and "1" for an empty one. On the
                    // "工作表格" sheet an empty value becomes "4" and also adds ☆ to results[0].
                    if(itemFields[fieldCount][1].Length>0)
                    {
                        itemFields[fieldCount][2] = "0";
                    }else{
                        itemFields[fieldCount][2] = "1";
                    }
                    parseStep=16;
                    if (sheetName.Equals("工作表格")){
                    	if(itemFields[fieldCount][1].Trim().Equals("")){
                       		results[0]+=("☆");
                    		itemFields[fieldCount][2] = "4";
                		}
                    }else if (sheetName.Equals("宝贝总数") && itemFields[fieldCount][0].IndexOf("速卖通") >= 0)
                    {
                        itemFields[fieldCount][1] += ("小时");
                    }else if (sheetName.Equals("机会宝贝原因") || sheetName.Equals("出售中宝贝原因") || sheetName.Equals("闲置宝贝原因") || sheetName.Equals("24小时已下架"))
                    {
                        // "原因" is appended before the two phrases are removed, so the suffix
                        // itself is never touched by the Replace calls.
                        if(itemFields[fieldCount][0].IndexOf("计划禁限状态")>=0)
                        {
                            itemFields[fieldCount][1] += ("原因");
                            itemFields[fieldCount][1]=itemFields[fieldCount][1].Replace("计划不足","").Replace("计划情况","");
                        }
                    }
                    
                    parseStep=17;
                    // Label renames come after the state is set, and every later lookup uses the
                    // new label.
                    if (itemFields[fieldCount][0].IndexOf("卖家服务") >= 0)
                    {
                        itemFields[fieldCount][0] = "开通卖家服务";
                    }
                    else if (itemFields[fieldCount][0].IndexOf("品牌设置") >= 0)
                    {
                    parseStep=18;
                        itemFields[fieldCount][0] = "指数品牌共享";
                        // The value is cut before "元)", for example "12(5元)" becomes "12(5". The
                        // IndexOf > 0 test means a value that starts with "元)" is left unchanged.
                        if (itemFields[fieldCount][1].IndexOf("元)")>0)
                        {
                            itemFields[fieldCount][1] = itemFields[fieldCount][1].Substring(0, itemFields[fieldCount][1].IndexOf("元)"));
                        }
                    }
                    else if (itemFields[fieldCount][0].IndexOf("一肆零柒贰伍捌") > 0)
                    {
                    parseStep=19;
                        if (itemFields[fieldCount][1].IndexOf("(安全")>0)
                        {
                            itemFields[fieldCount][1] = itemFields[fieldCount][1].Replace("(安全", "");
                        }
                    }
                    // fieldCount grows only on this stored path. The next pass searches for the
                    // following "$宝贝标题" from the current position in m.
                    fieldCount++;
                parseStep=9;
                    markerPos = m.IndexOf("$宝贝标题");
                }
            }
            parseStep=1000;
            // planName lives outside the passes, so the state-6 pass reads the last plan name set
            // in the plan pass.
            string planName="";
            for (int gg = 0; gg < fieldCount; gg++)
            {
                // Pass 1, which runs only when today is 1. A value with a rule in 属性表格 is promoted
                // from 0 to 3 and adds the rule to results[0], results[1] and results[2].
                if (itemFields[gg][2].Equals("0") && today==1)
                {
                    // dba is opened for each field and both branches close the reader and dba
                    // before the next field.
                    dba.Open();
                    cmd.CommandText = "SELECT 属性原则 FROM 属性表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 宝贝标题='"+SqlValue(itemFields[gg][0])+"'";
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        results[0] += (rd.GetString(0)+" ");
                        results[2] += (rd.GetString(0) + "☆");
                        results[1] += itemFields[gg][1]+"☆";
                        itemFields[gg][2] = "3";
                        rd.Close();
                        dba.Close();
                    }else{
                        rd.Close();
                        dba.Close();
                    }

                }
            }
            parseStep=2000;
            // strGO and strGO0 are used as exclusion values in the state-0 query. After the first
            // such query is built, strGO becomes "0". It is replaced by the row's second column
            // when the first column equals "线上个性化活动".
            string strGO="http://bao.taobao.com/go/chn/bsp/item_detail.php?id=";
            string strGO0="http://item.taobao.com/auction/item_detail_0_p.jhtml?id=";
            for (int gg = 0; gg < fieldCount; gg++)
            {
                // Pass 2 looks up state-0 fields by sheet, label and value (matched against
                // sheetUploadTime). A match appends "col0=col1 " to results[0] and moves the field
                // to state 1, where it joins the empty values for the next passes.
                if (itemFields[gg][2].Equals("0"))
                {
                    if(strGO.StartsWith("http://dc.taobao.com"))
                    {
                        cmd.CommandText = "SELECT bboss_user_id,商旺url FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 宝贝标题='"+SqlValue(itemFields[gg][0])+"' AND sheetUploadTime='"+SqlValue(itemFields[gg][1])+"' ORDER BY sheetUploadTime DESC";
                    }
                    else
                    {
                        cmd.CommandText = "SELECT bboss_user_id,商旺url FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 宝贝标题='"+SqlValue(itemFields[gg][0])+"' AND sheetUploadTime='"+SqlValue(itemFields[gg][1])+"' AND 工作表='"+SqlValue(sheetName)+"' AND 商旺url<>'"+SqlValue(strGO0)+"' AND bboss_user_id<>'"+SqlValue(strGO)+"' ORDER BY sheetUploadTime DESC";
                        strGO = "0";
                    }
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        if (rd.GetString(0).Equals("线上个性化活动") && strGO.Equals("0"))
                        {
                            strGO = rd.GetString(1);
                            strGO0 = rd.GetString(0);
                        }
                        results[0] += rd.GetString(0) + "=" + rd.GetString(1) + " ";
                        itemFields[gg][2] = "1";
                    }
                    rd.Close();
                    dba.Close();
                }
            }
            parseStep=3000;
            // Pass 3 matches state-1 fields in 工作表格 by label and value. A match is appended, but
            // the field moves to state 2 only when its value has no space; "红 色" stays at 1 and is
            // looked up again in the next pass.
            for (int gg = 0; gg < fieldCount; gg++)
            {
                if (itemFields[gg][2].Equals("1"))
                {
                    cmd.CommandText = ("SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(itemFields[gg][0]) + "' AND sheetUploadTime='" + SqlValue(itemFields[gg][1]) + "'");
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        results[0] += rd.GetString(0) + "=" + rd.GetString(1) + " ";
                        if (itemFields[gg][1].IndexOf(" ")<0)
                        {
                            itemFields[gg][2] = "2";
                        }
                    }
                    rd.Close();
                    dba.Close();
                }
            }
            parseStep=3001;
            // Same lookup against 属性表格. A state-1 field that matched in pass 3 but kept a space
            // can append a second entry here.
            for (int gg = 0; gg < fieldCount; gg++)
            {
                if (itemFields[gg][2].Equals("1"))
                {
                    cmd.CommandText = ("SELECT * FROM 属性表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(itemFields[gg][0]) + "' AND sheetUploadTime='" + SqlValue(itemFields[gg][1]) + "'");
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        results[0] += rd.GetString(0) + "=" + rd.GetString(1) + " ";
                        if (itemFields[gg][1].IndexOf(" ")<0)
                        {
                            itemFields[gg][2] = "2";
                        }
                    }
                    rd.Close();
                    dba.Close();
                }
            }
            parseStep=4000;parseStep=6000;parseStep=5000;parseStep=7000;
            // Pass 5 treats the value itself as a 宝贝标题. Any match moves the field to state 2,
            // spaces or not.
            for (int gg = 0; gg < fieldCount; gg++)
            {
                if (itemFields[gg][2].Equals("1"))
                {
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 宝贝标题='"+SqlValue(itemFields[gg][1])+"'";
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        results[0] += (rd.GetString(0)+ "=" + rd.GetString(1) + " ");
                        itemFields[gg][2] = "2";
                    }
                    rd.Close();
                    dba.Close();
                }

            }
            parseStep=8000;parseStep=9000;
            for (int gg = 0; gg < fieldCount; gg++)
            {
                // Only state-2 values with a '?' after their first character are split. For
                // example, "A?B" gives "A" and "B", and each trimmed piece is looked up as
                // sheetUploadTime with the field's label, appending every matching row.
                if (itemFields[gg][2].Equals("2") && itemFields[gg][1].IndexOf("?")>0)
                {
                    string[] sh1 = Regex.Split(itemFields[gg][1], "\\?", RegexOptions.IgnoreCase);
                    foreach(string s1 in sh1){
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(itemFields[gg][0]) + "' AND sheetUploadTime='"+SqlValue(s1.Trim())+"'";
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        results[0] += (rd.GetString(0)+ "=" + rd.GetString(1) + " ");
                        itemFields[gg][2] = "2";
                    }
                    rd.Close();
                    dba.Close();
                    }
                }
            }
            parseStep=10000;
            for (int gg = 0; gg < fieldCount; gg++)
            {
                // Each '-' piece is looked up as a 宝贝标题, and every match is appended to
                // results[0]. The field stays in state 2 whether or not a piece matched.
                if (itemFields[gg][2].Equals("2") && itemFields[gg][1].IndexOf("-")>0)
                {
                    string[] sh1 = Regex.Split(itemFields[gg][1], "-", RegexOptions.IgnoreCase);
                    foreach(string s1 in sh1){
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(s1.Trim()) + "'";
                    dba.Open();
                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        results[0] += (rd.GetString(0)+ "=" + rd.GetString(1) + " ");
                        itemFields[gg][2] = "2";
                    }
                    itemFields[gg][2] = "2";
                    rd.Close();
                    dba.Close();
                    }
                }
            }
            parseStep=11000;
            parseStep=12000;
            int planAdded=0;
            for (int gg = 0; gg < fieldCount; gg++)
            {
                // For each state-2 field, its plan name (planName) is read. Plans other than "方案 2"
                // then search every field for a row of that plan.
                if (itemFields[gg][2].Equals("2"))
                {
                    // Column 0 of the first 工作表格 row for this label becomes planName.
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题='" + SqlValue(itemFields[gg][0])+"'";
                    dba.Open();fPutLineForMsg(cmd.CommandText,3);

                    OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                    if (rd.Read())
                    {
                        planName = rd.GetString(0);
                        rd.Close();
                        dba.Close();
                        if (!planName.Equals("方案 2"))
                        {
                            string gridView0 = "";
                            string mtime="";
                    // Searches every stored field, in any state, for a row of this plan matching
                    // both label and value. The first hit supplies gridView0 from column 0 and
                    // mtime from its value, is set to 4, and ends the search.
                    for (int hh = 0; hh < fieldCount; hh++)
                    {
                        cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 方案='" + SqlValue(planName) + "' AND 宝贝标题='" + SqlValue(itemFields[hh][0]) + "' AND sheetUploadTime='" + SqlValue(itemFields[hh][1]) + "' ORDER BY sheetUploadTime DESC";
                        dba.Open();fPutLineForMsg(cmd.CommandText,3);

                        OleDbDataReader rd0 = dba.ExecuteCmd4Reader(cmd);
                        if (rd0.Read())
                        {
                            gridView0 = rd0.GetString(0);mtime=itemFields[hh][1];
                            rd0.Close();
                            dba.Close();
                            itemFields[hh][2] = "4";
                            break;
                        }
                        rd0.Close();
                        dba.Close();
                    }
                    // If no exact value matched, gridView0 becomes "*" and the search repeats by
                    // label only. A hit sets mtime and state 5. If neither search finds a row,
                    // mtime stays "".
                    if (gridView0.Length < 1)
                    {
                        gridView0 = "*";
                        for (int hh = 0; hh < fieldCount; hh++)
                        {
                            cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='"+SqlValue(sheetName)+"' AND 方案='" + SqlValue(planName) +"' AND 宝贝标题='" +SqlValue(itemFields[hh][0]) +"'";
                            dba.Open();fPutLineForMsg(cmd.CommandText,3);

                            OleDbDataReader rd0 = dba.ExecuteCmd4Reader(cmd);
                            if (rd0.Read())
                            {
                                 mtime=itemFields[hh][1];
                                rd0.Close();
                                dba.Close();
                                itemFields[hh][2] = "5";
                                break;
                            }
                            rd0.Close();
                            dba.Close();
                        }
                    }
                    // Looks for a row of a different plan whose 宝贝属性 equals gridView0 for the
                    // current label. When none exists, strPlan is "", so results[0] gains only a
                    // space.
                    cmd.CommandText = "SELECT * FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 方案<>'" + SqlValue(planName) + "' AND 宝贝属性='" + SqlValue(gridView0) + "' AND 宝贝标题='" + SqlValue(itemFields[gg][0]) +"' ORDER BY 日期 DESC";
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
                     results[0] += (strPlan+" ");
                     // planAdded makes sure each call adds at most one plan name to results[2] in this pass.
                     if (results[2].Length < 1 && planAdded == 0)
                     {
                         results[2] = "☆" + planName;
                         planAdded = 1;
                     }
                     else if (results[2].IndexOf("☆" + planName) < 0 && results[2].IndexOf("方案 2") < 0 && planAdded == 0)
                     {
                         fPutLineForMsg("kk2:" + results[2], 3);
                         results[2] += "☆" + planName + "☆";
                         fPutLineForMsg("kk2:" + results[2], 3);
                         planAdded = 1;
                     }
                     fPutLineForMsg("kk1:" + results[1], 3);
                     // mtime is added to results[1] only when it is not already there followed by ☆, a
                     // comma or a semicolon.
                     if (results[1].IndexOf("☆" + mtime + "☆") < 0 && results[1].IndexOf("☆" + mtime + ",") < 0 && results[1].IndexOf("☆" + mtime + ";") < 0)
                     {
                         results[1] += "☆" + mtime + "☆";
                         fPutLineForMsg("kk1:" + results[1], 3);
                     }
                     fPutLineForMsg("kk1:" + results[1], 3);
                     // Trailing commas and semicolons are cut before "☆label,value☆" is appended.
                     // State 6 hands the field to the next pass.
                     results[1] = results[1].TrimEnd(new char[]{',',';'}) + "☆" + FormatValue(itemFields[gg][0]) + "," + FormatValue(itemFields[gg][1]) + "☆";
                     fPutLineForMsg("kk1:" + results[1], 3);
                     itemFields[gg][2] = "6";
                        }
                    }
                    else
                    {
                        rd.Close();
                        dba.Close();
                    }
                }
            }
            for(int gg=0;gg<fieldCount;gg++)
            {
                if (itemFields[gg][2].Equals("6"))
                {
                    // This is the only parameterized query. OleDb binds '?' markers by position,
                    // so the parameter name does not matter. The label is bound against id.
                    // Parameters are cleared before and after, so later string-built commands on
                    // the same cmd carry no leftover value.
                    cmd.CommandText ="SELECT * FROM 工作表格 WHERE id=?";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("?", itemFields[gg][0]);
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
                        results[0] += strOK0 + " ";
                        // Branches on column 1 of the matched row. Freight handling is described
                        // below, and the plan in column 0 reaches results[2] unless it is "方案 2".
                        if (strOK1.Equals("物流主题"))
                        {
                            if (itemFields[gg][0].IndexOf("运费") >= 0)
                            {
                                // On a logistics row, freight values are put in front of results[1] and
                                // all other values are appended.
                                results[1] = "☆" + FormatValue(itemFields[gg][1]) + results[1].TrimEnd(new char[]{';',','});
                            }
                            else
                            {
                                results[1] = results[1].TrimEnd(new char[]{';',','}) + "☆" + FormatValue(itemFields[gg][1]) + "☆";
                            }
                            if (!strOK0.Equals("方案 2"))
                            {
                                results[2] = results[2].TrimEnd(new char[]{';',','}) + "☆" + strOK0 + "☆";
                            }
                        }
                        else
                        {
                            // A separate DataBase and command keep this lookup off cmd. Column 2
                            // of the row is matched as either 属性原则 or 宝贝标题, and a hit yields a
                            // "col0=" prefix; otherwise the prefix is "".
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
                            results[1] = results[1].TrimEnd(new char[]{';',','}) + "☆" + strInfo + FormatValue(itemFields[gg][0]) + "," + FormatValue(itemFields[gg][1]) + "☆";
                            // planName here is the last plan read in the earlier loop, not a value
                            // from this row.
                            if (!planName.Equals("方案 2"))
                            {
                                // When results[2] is empty it becomes "☆" plus the plan name, with
                                // no trailing ☆. Otherwise the name and a ☆ are appended, for
                                // example "☆P1☆" becomes "☆P1☆P2☆".
                                if (results[2].Length < 1)
                                {
                                    results[2] = "☆" + results[2] + planName;
                                }
                                else
                                {
                                    results[2] += planName + "☆";
                                }
                            }
                        }
                        // State 3 marks the field as handled, so no later pass picks it up.
                        itemFields[gg][2] = "3";
                    }
                    else
                    {
                        rd.Close();
                        dba.Close();
                    }
                }
            }
            parseStep=13000;
            parseStep=14000;
            // The last pass handles state-1 leftovers. 宝贝状态 is reported, 备注 is appended as text,
            // and anything else becomes state 7, meaning it matched nothing.
            for (int gg = 0; gg < fieldCount; gg++)
            {
                if (itemFields[gg][2].Equals("1"))
                {
                    if (itemFields[gg][0].Equals("宝贝状态"))
                    {
                        // Both branches add the same text to results[0] and results[2]. Only the
                        // results[1] text differs: "label=value☆" when results[2] already has
                        // content, and "value☆" otherwise.
                        if (results[2].Length > 1)
                        {
                            results[0] += "☆宝贝状态异常☆";
                            results[2] += "☆宝贝状态☆";
                            results[1] += itemFields[gg][0] + "=" + itemFields[gg][1] + "☆";
                            itemFields[gg][2] = "3";
                        }
                        else
                        {
                            results[0] += "☆宝贝状态异常☆";
                            results[2] += "☆宝贝状态☆";
                            results[1] += itemFields[gg][1] + "☆";
                            itemFields[gg][2] = "3";
                        }
                    }
                    else if (itemFields[gg][0].Equals("备注"))
                    {
                        // A 备注 field is appended as "☆label=value" with no closing ☆ and keeps
                        // state 1.
                        results[1] = results[1].TrimEnd(new char[]{','}) + "☆" + itemFields[gg][0] + "=" + itemFields[gg][1];
                    }
                    else
                    {
                        itemFields[gg][2] = "7";
                    }
                }
            }
            }catch(Exception e1)
            {
                // parseStep records the last step reached. It is written in front of the message so the
                // log shows where parsing stopped. A lookup that failed leaves dba open, so it is
                // closed here.
                fPutLineForMsg(""+parseStep.ToString()+e1.Message,1);
                dba.Close();
            }
            if (sheetName.Equals("推广须知"))
            {
                // These checks read originalText, so text removed from m during splitting still
                // counts as present.
                if (originalText.IndexOf("淘宝网") < 0)
                {
                    results[0] = "淘宝网☆" + results[0];
                }

                if (originalText.IndexOf("可以") < 0)
                {
                    results[0] += "可以☆";
                }
            }
            // results[1] and results[2] always leave this method starting with ☆, with trailing commas and
            // semicolons removed.
            if (!results[1].StartsWith("☆"))
            {
                results[1]="☆"+results[1];
            }
            if (!results[2].StartsWith("☆"))
            {
                results[2]="☆"+results[2];
            }
            // Commas are trimmed before semicolons. "☆a;," therefore ends as "☆a", but "☆a,;" ends
            // as "☆a," because only the semicolon is removed.
            results[1]=results[1].TrimEnd(new char[]{','});
            results[2]=results[2].TrimEnd(new char[]{','});
            results[1]=results[1].TrimEnd(new char[]{';'});
            results[2]=results[2].TrimEnd(new char[]{';'});
            {
            	// Runs only when results[2] equals this exact text. The segment from the last ◆
            	// onward is moved to the front: "☆x,◆y" becomes "◆y☆x,". TrimStart(',') does
            	// nothing there because the remaining part starts with ☆.
            	if(sheetName.Equals("营销日志") && results[2].Equals("☆☆④方案执行日志=已成功保存①")){
                	results[2]="☆☆方案执行日志=已成功保存方案【企划】①";
                	// This assumes results[1] contains ◆. Without one, LastIndexOf returns -1 and
                	// Substring throws outside any catch.
                	string ss4=results[1].Substring(results[1].LastIndexOf("◆"));
                	results[1]=ss4+results[1].Substring(0,results[1].LastIndexOf("◆")).TrimStart(new char[]{','});
            	}
            	// The prefix is added at most once, because its presence is checked first.
            	if(results[2].IndexOf("三扩F2扩现")>=0 && results[0].IndexOf("☆三扩F1%非所有问题☆")<0)
            	{
            		results[0]="☆三扩F1%非所有问题☆"+results[0];
            	}
                // ☆ is a single UTF-16 character, so Length-6 removes the last six characters,
                // which include the closing "☆☆".
                if(results[2].StartsWith("☆☆倾向性或诱导性词语") && results[2].EndsWith("☆☆"))
                {
            		results[2]=results[2].Substring(0,results[2].Length-6);
            	}
            	// This can apply after the previous rule. It needs at least six characters: a
            	// string like "x☆☆☆" would make Substring throw outside any catch.
            	if(results[2].EndsWith("☆☆") && results[2].IndexOf("☆☆☆")>0)
            	{
            		results[2]="☆☆"+results[2].Substring(0,results[2].Length-6);
            	}

            // Only one branch of this else-if chain runs for a sheet. Each tag is put at the front
            // only when results[0] does not already hold it.
            if (sheetName.Equals("出售中宝贝"))
            {
                if (results[0].IndexOf("☆宝贝分数低☆")<0)
                {
                    results[0] = ("☆宝贝分数低☆"+results[0]);
                }
            }
            else if (sheetName.Equals("机会宝贝"))
            {
                if (results[0].IndexOf("☆宝贝分数低☆")<0)
                {
                    results[0] = ("☆宝贝分数低☆"+results[0]);
                }
            }
            else if (sheetName.Equals("闲置宝贝"))
            {
                if (results[0].IndexOf("☆宝贝分数低☆")<0)
                {
                    results[0] = ("☆宝贝分数低☆"+results[0]);
                }
            }
            else  if (sheetName.Equals("今日特价"))
            {
                if (results[0].IndexOf("☆广告类禁忌词☆")<0)
                {
                    results[0] = ("☆广告类禁忌词☆"+results[0]);
                }
            }
            else  if (sheetName.Equals("宝贝总数") && results[1].IndexOf("◆◆◆")>0 && results[2].Length<3)
            {
                // This block runs only when results[1] has "◆◆◆" after its first character and results[2] is
                // shorter than three characters. It rebuilds results[2] from the forced-upgrade field.
                for (int gg = 0; gg < fieldCount; gg++)
                {
                    // The loop has no break, so every field with this label rewrites results[2]
                    // the same way and prefixes results[1] again.
                    if (itemFields[gg][0].Equals("强制提升成中级版状态"))
                    {
                        results[2] = "☆倾向性或诱导性词语=初级版状态=强制提升成中级版状态=☆";
                        // Looks for a 属性表格 row for this label whose 属性原则 equals the value, limited
                        // to labels that also appear in 工作表格. A hit appends its column 0 twice to
                        // results[0]; "初级版状态" without a hit adds the tendency tag; any other value
                        // adds the upgrade tag.
                        cmd.CommandText = "SELECT * FROM 属性表格 WHERE 工作表='" + SqlValue(sheetName) + "' AND 宝贝标题 IN (SELECT 宝贝标题 FROM 工作表格 WHERE 工作表='" + SqlValue(sheetName) + "') AND 宝贝标题='" + SqlValue(itemFields[gg][0]) + "' AND 属性原则='" + SqlValue(itemFields[gg][1]) + "'";
                        dba.Open();
                        OleDbDataReader rd = dba.ExecuteCmd4Reader(cmd);
                        if (rd.Read())
                        {
                            string strName = rd.GetString(0);
                            results[1] = "☆" + itemFields[gg][1] + "=" + results[1].TrimStart(new char[]{','});
                            results[0] += strName + "☆" + strName + " ";
                        }
                        else if (itemFields[gg][1].Equals("初级版状态"))
                        {
                            results[1] = "☆" + results[1].TrimStart(new char[]{','});
                            results[0] += "☆倾向性或诱导性词语☆";
                        }
                        else
                        {
                            results[1] = "☆" + itemFields[gg][1] + "=" + results[1].TrimStart(new char[]{','});
                            results[0] += "☆强制提升成中级版状态☆";
                        }
                        rd.Close();
                        dba.Close();
                    }
                }
            }else if (sheetName.Equals("搜索优先级"))
            {
                if (results[0].IndexOf("☆精确匹配原则☆")<0)
                {
                    results[0] = ("☆精确匹配原则☆"+results[0]);
                }
            }
            }

            // The results are returned even after a caught failure and hold whatever the passes
            // appended before it.
            return results;
        }
    }
}

/*
 * Scrapes paged listing HTML into a database of item links and names, offers select-all,
 * select-none and invert buttons for the grid, and fetches item pictures to local files.
 * ReadGoodsPage fetches a page, cuts out the list block, checks each item link against the
 * database, inserts the new ones, then recurses into the next page with the current page as
 * referer. subPic drives each picture download by starting DownloadUrl or DownloadImage on a
 * worker thread and pumping UI messages while it polls downloadStatus. The fields downloadSource,
 * downloadTarget, downloadReferer, highQuality and downloadStatus are the only channel between
 * them, so they must be set before the status is reset to 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using Microsoft.VisualBasic;
using System.IO;
namespace CopyPP
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		#region read goods list
		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal; for example
		/// O'Neil becomes O''Neil. A null input stays null, which then concatenates as empty text.
		/// </summary>
		private static string SqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// s is passed along unchanged. index is the page number used in messages and rises by one
		/// for each followed page. A referer longer than four characters selects GetPage with that
		/// referer; otherwise GetHtml is used.
		/// </summary>
		private void ReadGoodsPage(int s, String src, String time, String kind, String pageUrl, int index, String referer)
		{
			// step records the last stage reached, so the catch can report where parsing stopped.
			int step=0;
			// Allows two refetches when the list marker is missing; on the third miss the code
			// goes on with the page as fetched.
			int retries=2;
			String html="";
			try 
			{
				// The loop runs only while stopRequested is false. Every path ends in break, and
				// continue is used only to refetch the same page.
				while(!stopRequested)
				{
					// Sleeps a second and pumps the message queue before each fetch, so the form
					// stays responsive while this runs on the UI thread.
					System.Threading.Thread.Sleep(1000);
					System.Windows.Forms.Application.DoEvents();
					if (referer.Length>4) html=GetPage(pageUrl,referer); else html=GetHtml(pageUrl);
					html=txtConvSimple(html);
					// Overwrites the same file with each fetched page, so only the latest page
					// remains there.
					StreamWriter writer = new StreamWriter(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㅒㅆㅅㅒㅘㅚㄴㄱㄳㅟㅆㄶㄸㅃㅏㅂ"),false,System.Text.Encoding.Default);
					writer.Write(html);
					writer.Close();
					// Either marker found past position 0 ends this page with a message and skips
					// all parsing.
					if (html.IndexOf(HiddenStrings.Table.Lookup("ㅊㄷㅉㅅㄴㅆㄱㅃ"))>0 || html.IndexOf(HiddenStrings.Table.Lookup("ㄳㄲㅕㅙㅄㄸㅆㅑㄱㅎㄺ"))>0){fPutLineForMsg(HiddenStrings.Table.Lookup("ㅒㅆㅅㅒㅑㄳㅜㅆㅟㅚㅟㅝㅛㅇㅐㄳㅜㅕㅕㅐㅔㅆ")+src.ToString()+HiddenStrings.Table.Lookup("ㅜㅐㅄㅆㅚㅆㅔㄷㅃㄷㄳㅜㅕㅕㅐ")+time+HiddenStrings.Table.Lookup("ㄱㅙㅃㅑㅐㅆ")+kind+HiddenStrings.Table.Lookup("ㄱㅙㅃㅅㅘㅙㅒㅋㅃㄷㅅㅔㅆㅓㅜㅂ")+index.ToString()+HiddenStrings.Table.Lookup("ㅜㅜㅔㅗㅘㅚㄳㄲㅕㅙㅄㅙㅄㅛㄱㅇㅐ"),1);break;}
					html=html.Replace(HiddenStrings.Table.Lookup("ㅄㅐㅚㅎㄴㅊㅆ"),HiddenStrings.Table.Lookup("ㅐㅓㅂㅘㅘㅜㅆㅛ"));step=1;
					int pos;
					// Takes the last occurrence of one next-page marker, falling back to a second
					// marker when the first is missing or at position 0.
					pos=html.LastIndexOf(HiddenStrings.Table.Lookup("ㅜㄳㄱㄳㄴㅎㅗㅗㅆㄷㅔㅔㄸㅒㅛㅑㄳㄲㅛㄷㅔㅒㅇㅕㄷ"));if(pos<1) pos=html.LastIndexOf(HiddenStrings.Table.Lookup("ㅏㄶㄱㅂㅄㄳㄲㅕㅟㅗㅊㅙㅝㅗㄲㅝㅐㅆㅠㅇㅕ"));step=2;
					String nextPage="";
					// A pos under 20 counts as no next-page link, leaving nextPage empty.
					if(pos>=20)
					{
						step=3;
						nextPage=html.Substring(0,pos);
						nextPage=nextPage.Substring(nextPage.LastIndexOf(HiddenStrings.Table.Lookup("ㅂㅐㅓㅜㅃㅐㅅㅘㅗㅕㅛㄷㅑㅔㄸ")));
						// If the further marker appears in the cut text, nextPage is cleared;
						// otherwise it is trimmed at the closing marker so only the link remains.
						if(nextPage.IndexOf(HiddenStrings.Table.Lookup("ㅈㄱㄱㅜㄲㄱㅃㄸㅆㄷㅔㄸㄴㄳㅓㅔㅃㅏㅂ"))> 0) nextPage=""; else nextPage=nextPage.Substring(0,nextPage.IndexOf(HiddenStrings.Table.Lookup("ㄷㅆㅝㅂㅆㄱㅘㅄㅑㅏㄶㅚㅓㅔㄸㄴㅏㅛㅛㅒㄷㅒㅛㅑ")));
					}
					step=8;
					pos=html.IndexOf(HiddenStrings.Table.Lookup("ㄱㄳㄳㄳㅒㅆㅒㅔㅆㅓㅔㅔㅈㅈㄱㅛㅛㅘㅎㅎㅙㅙㄶㄴㄱㅘㅆㅔㅏㅏㅛㅏㄶㄷㄱㄳㅗㅚㅚㄱㅜㅏ"));
					// retries goes 2 to 1 to 0 across refetches; once it reaches -1 the loop falls
					// through with the current page.
					if(pos<0){retries--;if(retries>=0) continue;}
					// A pos of 0 leaves html unchanged, since it already starts at the marker.
					if(pos>0)html=html.Substring(pos);step=9;
					pos=html.IndexOf(HiddenStrings.Table.Lookup("ㄷㄹㄶㄳㅟㄱㅗㅚㅕㅔㄲㄲㄳㄺㅅㅕㅆㄳㅚㅐㅘㄱㅓㄷㅕㅔㅆㅓㄱㄱ")); if ( pos < 1) {pos=html.IndexOf (HiddenStrings.Table.Lookup("ㄴㄱㄱㅆㄱㄶㅛㄴㄳㅜㄴㅊㅕㅛㅐㅔㅕㅐㅜㅑㅙㅔㅑㅘㅤ"));}
					// Without a list block start, the page is logged and the loop ends, so no next
					// page is followed.
					if (pos < 1) {fPutLineForMsg(HiddenStrings.Table.Lookup("ㅐㄴㄳㅝㅆㄷㅚㄳㅚㅐㅜㅔㅆㅔㄷㅃㄳㅛㅕㅆㅔㅆㅟㄳㄲㅕㅙㅄㅙㅄㅛㅖㅗㄱㅗ")+src.ToString()+HiddenStrings.Table.Lookup("ㅐㄴㄳㅝㅆㅚㄳㅕㄴㅄㅕㅘㅓㅘㅐㄳㅔㅜㅊㅗㄱㅗㅛㅑㄳㄲㅕㅙㅄㅙㅄㅛㅖㅗㄱㅗ")+time+HiddenStrings.Table.Lookup("ㅓㅛㅜㅛㅃㅜㅜㄱㄴㄱㄷㄔㅚㅛㅘㅘㅓㅙㅟㅘㅃ")+kind+HiddenStrings.Table.Lookup("ㅓㅛㅜㅛㅃㅜㅜㄱㄴㄱㅓㄶㅟㅘㅘㅓㅙㅟㅘㅃ")+index.ToString()+HiddenStrings.Table.Lookup("ㄷㅆㅉㅆㅆㅘㅖㅔㄷㅐㄱㅕㅗㅙㅄㅙㅄㅛㅇㅐ"),1);break;}
					html=html.Substring(pos);
					// Cuts the block at its end marker; if that marker is absent, IndexOf gives
					// -1, Substring throws, and the outer catch logs it with step 9.
					html=html.Substring(0,html.IndexOf(HiddenStrings.Table.Lookup("ㄱㄳㄳㄷㅃㅜㅚㅕㅆㄴㄷㄲㅜㄱㅆㅔㅒㄷㅓㅙㅄㅙㅄㅛㅖㅗㄱㅜㅐㅔㅕ")));
					// One connection and one command are reused for every item in the block; each
					// query opens and closes the connection.
					DataBase db = new DataBase();
					OleDbCommand cmd = new OleDbCommand();
					int added=0;
					int existing=0;
					System.Threading.Thread.Sleep(1000);
					System.Windows.Forms.Application.DoEvents();
					// Items are found by their container div; the loop needs pos above 0, so a
					// match at position 0 would end it.
					pos=html.IndexOf(@"<div class=""desc-lazyload-container"" data-tfs-url='");
					while (pos >0)
					{
						// Returns at once on stop, without the summary line and without following
						// the next page.
						if(stopRequested==true) return;
						step=12;
						// Advancing one character past pos makes the later search find the next
						// item rather than the current one.
						html=html.Substring(pos+1);
						int start=html.IndexOf(HiddenStrings.Table.Lookup("ㄱㄸㄸㅜㄲㄱㅃㅑㄳㄲㅛㄷㅔㅔㅐㄳㅜㅚㅕㅔㅆㅐㄴㅏ"));
						html=html.Substring(start);
						String url=html.Substring(0,html.IndexOf(HiddenStrings.Table.Lookup("ㄴㄴㅐㅆㅕㅛㅛㅑㄷㅒㅔㄷㅏㅗㅐㄴㅒㄷㅔㅞㄷㅑㅘㅆㄸㅏㅃㄸㅔㅆㄳㄲㅕㅙㅄㅙㅄㅛㅜㄱㅘㄷㅔ")));
						step=15;
						// Skips seven characters from the start of the marker to reach the name
						// text.
						html=html.Substring(html.IndexOf(HiddenStrings.Table.Lookup("ㄱㄳㄳㅜㄴㄱㄶㅜㅚㅕㅆㄴㄕㄲㅜㄴㄔ"))+7);
						String name=html.Substring(0,html.IndexOf(HiddenStrings.Table.Lookup("ㄷㅆㄷㅕㅆㄷㅆㅑㅏㅂㄱㅎㄺ"))).Trim().Replace(HiddenStrings.Table.Lookup("ㅐㅔㅐㅏㅜㅃㅏㅀㅇㅏㄴ"),HiddenStrings.Table.Lookup("ㅆㅐㅚㅎㄴㅊ")).Replace(HiddenStrings.Table.Lookup("ㅘㅏㅙㄱ"),"").Replace(HiddenStrings.Table.Lookup("ㅆㅐㅚㅎㅐㅜㅔㅆㄷㅕㅆㅑㅏㄶㅚㅓ"),HiddenStrings.Table.Lookup("ㅐㄴㅐㅕㅐㅜㅘㅆ"));
						// Looks the url up first; any returned row means it is already stored.
						cmd.CommandText=HiddenStrings.Table.Lookup("ㄳㅑㄳㄳㅚㅒㅐㄱㅏㅚㅖㅛㅔㅆㅕㅘㅗㅔㅆㅘㅗㅏㄱㅎㄺㅇㅐㄳㅡㄷㅘㅘㅘㄳㅒㄳㅚㄴㅚㅔㅆㅘㄷㄱㅡㄱㄳㅕㅙㅄㅙㅄㅛㅆㅌㅃㅒㅕㄱㄱㅎㅐㅔㅗㄳㅡㄷㅕㅓㅅㅗㅘㅎㅛㅗㅘㅘㅗㅘㅚㄳㅡㄷㅘㅘㄳㅡㄷㅘㅓㄷㄱㅕㅔㄸㅕㅜㅑㅀㄱㄸㄸㅜㄲㄷㅔㄸㄴㄳㅓㅏㅄㄳㅔㅙㅕㅘㅐㄳㅔㅜㅕㅈㅘㅆㅐㅔㅛㅗㅒㅕㅘㅚㅟㄴㅛㅗㅒㅕㅘㅚㅟㅘㅆㄔㅜㄳㄷㅕㅆㄷㅆㅑㅏㅂㄱㅎㄺㅆㅌㅛㅇㅇㅛㅙㅃㅙㅝㅛㅄㄳㄲㅕㅙㅄㅙㅄㅛㅖㅗㄱㅜㅆㅌㅥ")+SqlText(url);step=16;
						db.Open();
						OleDbDataReader reader = db.ExecuteCmd4Reader(cmd);
						// A duplicate only raises existing; nothing is written.
						if(reader.Read()) {existing++;// got same url
							reader.Close();db.Close();}
						else
						{
							reader.Close();
							db.Close();
							// Builds the insert from src, time, kind, name and url, each passed
							// through SqlText.
							cmd.CommandText = HiddenStrings.Table.Lookup("ㄳㅑㄳㄳㅚㅖㅐㅘㅄㅑㅀㅇㅐㄴㅡㅖㄱㅐㅯㅍㅗㅙㅇㄴㅚㅆㅌㅥㄳㅑㄳㄳㅚㅕㅐㅓㄷㅉㅒㄷㅔㄴㅄㅐㅑㄸㅚㅟㄴㅜㅀㅇㅐㄴㅡㅖㄱㅐㅯㅍㅗㅙㅇㄴㅚㅥㅞㅇㅗㅙㅆㅕㅛㅛㅑㄷㅘㅚㄷㄸㄱㅏㅏㅘㅔㄸㄴㅘㅕㄷㅖㅘㅖㅑㄱㅗㄷㅔㄸㅚㅎㅐㅐㄳㅜㄴㅚㅕㄱㅕㅔㅏㅂㅆㅌㅃㅒㅕㅞㄷㅏㅄㅑㄶㅚㅓㅥ")+SqlText(src)+HiddenStrings.Table.Lookup("ㅔㅓㅞㄳㅡㄷㅜㅆㅌㅛㅜㅑㅅㅜㄷㄱㅕㅆㅗㅛㅕㅏㄶㅖㄸㅏㄶㅔㄸㅎㅚㅕㅘㅆㅀℌˡʹ")+SqlText(time)+HiddenStrings.Table.Lookup("ㅚㅓㅕㅕㅆㅑㅆ")+SqlText(kind)+HiddenStrings.Table.Lookup("ㅤ")+SqlText(name)+HiddenStrings.Table.Lookup("ㅚㅓㅕㅕㅗㅛㅑㅊㅍㄷㅖㅏㄸㅛㅘㅘㅓㄴㅅㅓㅆ")+SqlText(url);
							// A failed insert is logged and does not stop the remaining items;
							// added counts only successful inserts.
							try
							{db.ExecuteCmdNonQuery(cmd);added++;}
							catch(Exception e)
							{if(e.Message.IndexOf(HiddenStrings.Table.Lookup("ㅕㅆㅑㅏㅈㄱㅜㅈㅊㅕㅑㅛㅘㅐㄷㅙㅏㅔㅆㅐㅒㄱㅄㅙㅄㅔㄳㄲㅕㅙㅄㅙㅄㅛㅖㅗㄱㅜㅑㅏ"))>0) fPutLineForMsg(HiddenStrings.Table.Lookup("ㅆㅤㄲㅕㅞㅇㅐㄱㅏㅞㅤ")+name+HiddenStrings.Table.Lookup("ㅡㅖㄱㅐㅯㅍㅗㅙㅘㅕㅔㅖㄱㅆ㍍ㅌㅃ"),1); else fPutLineForMsg(e.Message,1);}
						}
						// The search runs on html that has already moved past the current item, so
						// each round finds the following one.
						pos=html.IndexOf(HiddenStrings.Table.Lookup("ㄱㄳㄳㅜㄴㄱㄶㅜㅚㅕㅆㄴㄕㄲㄴㄳㄴㅕ"));
					}
					// Summary with the page index, the added count and, when nonzero, the count of
					// links already present.
					fPutLineForMsg(HiddenStrings.Table.Lookup("ㅆㄴㄳㅝㅆㅚㄳㅕㄴㅄㅕㅘㅓㅘㅐㄳㅔㅜㅊㅗㄱㅗ")+src.ToString()+HiddenStrings.Table.Lookup("ㅜㄳㅕㄴㅄㅕㅘㅓㅘㅐㄳㅔㅜㅊㅗㄱㅗ")+time+HiddenStrings.Table.Lookup("ㅐㄴㅡㅖㅖㅐㅘㄱㅗㅔㄴㅆㅀ")+kind+HiddenStrings.Table.Lookup("ㅐㄴㄳㅅㅘㅙㅒㅋㅃㄷㅅㅔㅆㅓㅜㅀㅒㅔㄷㅏㄸㅆ")+index.ToString()+HiddenStrings.Table.Lookup("ㅑㅙㅀㄱㅏㅀㅞㅛㅇㅐ")+added.ToString()+HiddenStrings.Table.Lookup("ㅕㅆㅑㅏㅀㅔㅏ")+(existing>0?existing.ToString()+HiddenStrings.Table.Lookup("ㅔㅚㅕㅔㄳㅑㅙㅀㄱㄸㄷㅤ"):""),1);
					System.Threading.Thread.Sleep(500);
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(500);
					System.Windows.Forms.Application.DoEvents();
					// nextPage must be longer than two characters. The recursive call passes the
					// current url as referer, so every later page uses GetPage, and each followed
					// page adds a stack frame.
					if(nextPage.Length > 2 && stopRequested !=true)
					{
						index++;
						System.Threading.Thread.Sleep(500);
						System.Windows.Forms.Application.DoEvents();
						System.Threading.Thread.Sleep(500);
						System.Windows.Forms.Application.DoEvents();
						ReadGoodsPage(s,src,time,kind,nextPage,index,pageUrl);
						System.Threading.Thread.Sleep(500);
						System.Windows.Forms.Application.DoEvents();
					}break;
				}
			}
			catch(Exception e5)
			{
				// The step number is printed before the message so the failing stage can be told
				// apart; the html as cut so far is then saved.
				fPutLineForMsg(step.ToString()+e5.Message,1);
				StreamWriter writer = new StreamWriter(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㅔㅐㅜㅃㅛㅑㄶㅚㅓㅌㅘㅇㄷ"),false); writer.WriteLine(html); writer.Close();
			}
		}
		#endregion		
		#region select rows
		/// <summary>
		/// Sets column 0 to 1 on every row. jinqunshequ is called when unregistered, but the rows are
		/// changed either way.
		/// </summary>
		private void SelectAll_Click(object sender,EventArgs e)
		{
			if(!IsRegistered()) {jinqunshequ();}
			if(dataGrid1.DataSource != null)
			{
				// The grid's DataSource is cast to DataTable; any other source type throws
				// InvalidCastException.
				for (int i=0;i < ((System.Data.DataTable)dataGrid1.DataSource).Rows.Count;i++)
				{
					((System.Data.DataTable)dataGrid1.DataSource).Rows[i][0] = 1;
				}return;
			}fPutLineForMsg(HiddenStrings.Table.Lookup("ᅷᄽᄽᅷᄾᄉᄾᆬᆵᆵᆧᄻᅷᅷᅷᄻᄃᅷᄾᅟᅣᅃᅟᅣ"),1);return;
		}
		/// <summary>
		/// Sets column 0 to 0 on every row; with no table bound it logs a message instead.
		/// </summary>
		private void SelectNone_Click(object sender,EventArgs e)
		{
			if(!IsRegistered()) {jinqunshequ();}
			if(dataGrid1.DataSource != null)
			{
				for (int i=0;i < ((System.Data.DataTable)dataGrid1.DataSource).Rows.Count;i++)
				{
					((System.Data.DataTable)dataGrid1.DataSource).Rows[i][0] = 0;
				}return;
			}fPutLineForMsg(HiddenStrings.Table.Lookup("ᅷᄽᄽᅷᄾᄉᄾᆬᆵᆵᆧᄻᅷᅷᅷᄻᄃᅷᄾᅤᅡᅟᅣᅃᅟᅣᅥᆩ"),1);return;
		}
		/// <summary>
		/// Flips column 0 with (v+1)%2, so 1 becomes 0 and 0 becomes 1. The cell must hold a boxed
		/// int or the cast throws; a value such as 2 would become 1.
		/// </summary>
		private void InvertSelection_Click(object sender,EventArgs e)
		{
			if(!IsRegistered()) {jinqunshequ();}
			if(dataGrid1.DataSource != null)
			{
				for (int i=0;i < ((System.Data.DataTable)dataGrid1.DataSource).Rows.Count;i++)
				{
					((System.Data.DataTable)dataGrid1.DataSource).Rows[i][0] = ((int)((System.Data.DataTable)dataGrid1.DataSource).Rows[i][0] + 1) % 2;
				}return;
			}fPutLineForMsg(HiddenStrings.Table.Lookup("ᅷᄽᄽᅷᄾᄉᄾᆬᆵᆵᆧᄻᅷᅷᅷᄻᄃᅷᄾᅠ"),1);return;
		}
		#endregion
		/// <summary>
		/// Encodes str with the named code page, then decodes those bytes as ASCII, so each byte
		/// above 127 becomes '?'; a two-byte character yields two question marks.
		/// </summary>
		public string GB2ASCII(string str)
		{
			return 
				System.Text.Encoding.ASCII.GetString
				(System.Text.Encoding.GetEncoding(HiddenStrings.Table.Lookup("ᅷᄽᄽᅷᅠᄉᄾᆩᆵᆵᆧᄻᅷᅷᅷᄻᄃᅷᄽᅟᅡᅃᅟᅣ"))
				.GetBytes(str));
		}

		#region download url
		/// <summary>
		/// Shares state through fields. The caller sets downloadSource and downloadTarget, clears
		/// downloadStatus to 0, then polls it; 2 means success and 3 means failure.
		/// </summary>
		private void DownloadUrl()
		{
			// Waits while an earlier status is still set; since the caller resets status to 0
			// before starting the thread, this normally passes at once.
			while(downloadStatus > 0) {System.Threading.Thread.Sleep(0);}
			String url=downloadSource;
			String path=downloadTarget;
			try
			{
				System.Net.WebClient client=new System.Net.WebClient();
				// Any failure, including a bad url or path, sets status 3 rather than raising.
				client.DownloadFile(url, path);
				downloadStatus=2;
			}
			catch(Exception)
			{
				downloadStatus=3;
			}
		}
		#endregion
		#region download image & copy
		/// <summary>
		/// Same status protocol as DownloadUrl, and it also reads the referer from downloadReferer.
		/// highQuality selects the quality settings.
		/// </summary>
		private void DownloadImage()
		{
			while(downloadStatus >0){System.Threading.Thread.Sleep(0);}
			String url=downloadSource;
			String path=downloadTarget;
			String referer=downloadReferer;
			try
			{
				System.Net.HttpWebRequest request=
					(System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
				// Waits at most 30 seconds for the response.
				request.Timeout = 30000;
				request.Referer=referer;
				System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
				if(response.ContentType.ToString().ToLower().IndexOf(HiddenStrings.Table.Lookup("ㅜㅜㄱㄴㄳㅓㄴㄷㅁㅏㄶㄴㄷㅕㅑ"))>=0)
				{
					// The response stays open, since the picture is read from it below. The
					// changed path is written back to downloadTarget so the caller picks it up after
					// the wait.
					path=path.Replace(HiddenStrings.Table.Lookup("ㅑㅙㅀㅰㅐㅘㅗㄱㅑㅙㅀㅰㅐㅘㅗㄱ"),HiddenStrings.Table.Lookup("ㅑㅙㅀㅞ㍍ㄱㅅㅕㅛㅛㅑ"));
					downloadTarget=path;
				}
				// The bitmap is decoded straight from the response stream.
				Bitmap img=new Bitmap(response.GetResponseStream());
				try
				{
					// Graphics.FromImage throws for indexed pixel formats; that case falls to the
					// catch, which first redraws the picture onto a new 32-bit bitmap.
					Graphics gp = Graphics.FromImage (img);
					if (highQuality) 
					{
						gp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
						gp.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
						gp.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
						gp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
					}
					else
					{
						gp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
						gp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
					}
					// Draws a black line one pixel long at the centre and another at the top-left
					// corner; for a 400x300 picture the first runs from (200,150) to (200,151).
					gp.DrawLine(Pens.Black,new Point(img.Width/2,img.Height/2),new Point(img.Width/2,img.Height/2+1));
					gp.DrawLine(Pens.Black,new Point(0,0),new Point(0,1));
					// Saves as GIF when the lowercased path contains the marker, otherwise as
					// JPEG.
					if(path.ToLower().IndexOf(HiddenStrings.Table.Lookup("ㅟㅚㅐ"))>=0)
						img.Save(path,System.Drawing.Imaging.ImageFormat.Gif);
						else
						img.Save(path,System.Drawing.Imaging.ImageFormat.Jpeg);
					response.Close();
					gp.Dispose();				
				}
				catch(Exception)
				{
					try
					{
						Bitmap img2 = new Bitmap (img.Width, img.Height);  
						// Copies the source resolution so the redrawn picture keeps its DPI.
						img2.SetResolution (img.HorizontalResolution, img.VerticalResolution);  
						Graphics gp = Graphics.FromImage (img2);  
						if (highQuality) 
						{
							gp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
							gp.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
							gp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
						}
						else
						{
							gp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
							gp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
						}
						gp.DrawImage (img, 0, 0);  
						gp.DrawLine(Pens.Black,new Point(img.Width/2,img.Height/2),new Point(img.Width/2,img.Height/2+1));
						gp.DrawLine(Pens.Black,new Point(0,0),new Point(0,1));
						if(path.ToLower().IndexOf(HiddenStrings.Table.Lookup("ㅟㅚㅘ"))>=0)
							img2.Save(path,System.Drawing.Imaging.ImageFormat.Gif);
						else
							img2.Save(path,System.Drawing.Imaging.ImageFormat.Jpeg);
						response.Close();
						gp.Dispose();	
					}
					catch(Exception ex)
					{
						// Rethrown so the outer catch sets status 3.
						throw ex;
					}
				}
				// Status 2 is set only after a file has been saved.
				downloadStatus=2;
			}
			catch(Exception)
			{
				downloadStatus=3;
			}
		}
		#endregion
		#region get goods picture
		/// <summary>
		/// Returns the local path in use, which can differ from durl when DownloadImage rewrites
		/// downloadTarget. reps allows one low-quality refetch, tries allows one retry after an
		/// exception, and repf counts failed attempts before the fallback copy.
		/// </summary>
		private String subPic(String surl,String durl,string referer)
		{
			// Replaces backslashes first, so the existence check and every later use see the same
			// path form.
			durl=durl.Replace(@"\",HiddenStrings.Table.Lookup("ㅔ"));
			int reps = 1;
			int tries=1;
			int repf=2;
			// An existing file is returned without any download.
			if(File.Exists(durl)) return durl;
			// dos starts at -1 when checkBox13 is checked, so the image path is tried first; otherwise it
			// starts at 0 and the plain file download is tried first.
			int dos=-1;
			if(checkBox13.Checked) dos=-1; else dos=0;
			String result;
			while(true)
			{
				try
				{
					while(repf >= 0)
					{
						// Setting dos to 1 before the plain download means a failure here leads to
						// the image path on the next round.
						if(dos==0){dos=1;
							String url=surl;
							String path=durl;
							downloadTarget=path;
							downloadSource=url;
							downloadStatus=0;
							// The worker thread downloads while this thread pumps messages every
							// 10 ms until the status leaves 0.
							System.Threading.Thread th1=
								new System.Threading.Thread(new System.Threading.ThreadStart(DownloadUrl ));
							th1.Start();
							while(downloadStatus==0)
							{
								System.Windows.Forms.Application.DoEvents();
								System.Threading.Thread.Sleep(10);
							}
							if(downloadStatus==3){dos=1;repf--;continue;}
							dos=2;
							FileInfo info = new FileInfo(durl);
							// Integer division, so any file smaller than KiloBytes bytes gives 0.
							long size=info.Length/KiloBytes;
							// An empty or tiny file is replaced by a bundled placeholder chosen by
							// extension; copy errors are ignored and durl is returned.
							if(size==0)
							{
								try
								{
									if(durl.ToLower().IndexOf(HiddenStrings.Table.Lookup("ㄱㅅㄳㅜ"))>=0)
										File.Copy(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㅉㅔㅘㅔㅚㅗㅛㅏㅎㄷㅘㅀㅜㅠㅞㅀㄴㅄㅔㅌㄳㅟㅏㄶㅚㅉㅒㅖㅄ")+HiddenStrings.Table.Lookup("ㅐㅘㅏㅦㅂㅅㅜㅙㅜㅄㅅㅢㄳ"),durl,true);
									else
									File.Copy(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㅉㅔㅘㅔㅚㅗㅛㅏㅎㄷㅘㅀㅜㅠㅞㅀㄴㅄㅔㅌㄳㅟㅏㄶㅚㅉㅒㅖㅄ")+HiddenStrings.Table.Lookup("ㅐㅘㅏㄶㄷㅐㅛㅘㅓㅚㅗㅗㅇㅖㅐㅏㅗㅔㄷㅖ"),durl,true);
								}
								catch(Exception)
								{
								}return durl;
							}
							// Above 512 KiB (524288 bytes), the picture is fetched again once with
							// highQuality false, using the low-quality settings. reps of 1 limits this to a
							// single retry.
							if(size > 512 && reps > 0 || downloadStatus==3)
							{
								reps--;
								try
								{
									File.Delete(durl);
								}
								catch(Exception)
								{
								}
								highQuality=false;
								downloadTarget=path;
								downloadSource=url;
								downloadReferer=referer;
								downloadStatus=0;
								System.Threading.Thread th2=
									new System.Threading.Thread(new System.Threading.ThreadStart(DownloadImage ));
								th2.Start();
								while(downloadStatus==0)
								{
									System.Windows.Forms.Application.DoEvents();
									System.Threading.Thread.Sleep(10);
								}
								// Takes the target back, since DownloadImage may have renamed it.
								durl=downloadTarget;
								if(downloadStatus==3){repf--;continue;}
							}return durl;
						}
						// dos moves from -1 to 0, otherwise to 3, which no branch handles; a
						// failed fetch below resets it to 0 so the plain download is tried next
						// round.
						if(dos==-1)dos=0; else dos=3;
						// The first image fetch always uses the high-quality settings.
						highQuality=true;
						downloadTarget=durl;
						downloadSource=surl;
						downloadReferer=referer;
						downloadStatus=0;
						System.Threading.Thread th3=
							new System.Threading.Thread(new System.Threading.ThreadStart(DownloadImage ));
						th3.Start();
						while(downloadStatus==0)
						{
							System.Windows.Forms.Application.DoEvents();
							System.Threading.Thread.Sleep(10);
						}durl=downloadTarget;
						if(downloadStatus==3){
							dos=0;
							repf--;
							continue;
						}
						FileInfo info2 = new FileInfo(durl);
						long size2=info2.Length/KiloBytes;
						// Same placeholder rule as for the plain download.
						if(size2==0)
						{
							try
							{
								if(durl.ToLower().IndexOf(HiddenStrings.Table.Lookup("ㄱㅅㄳㅜ"))>=0)
									File.Copy(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㅊㅛㅚㅎㅑㅙㅜㅅㅛㄳㅅㅕㅘㅗㅜ")+HiddenStrings.Table.Lookup("ㅐㅘㅏㄶㄷㅐㅛㅘㅓㅚㅗㅗㅇㅖㅐㅏㅗㅔㄷㅖ"),durl,true);
								else
									File.Copy(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㄹㅎㅓㄓㅙㅒㅗㅏㅜㅙㅐㅗㅗㅛㅏㅘㅚㅖㅘㄱㄳㅘㅛㅐㅔㅚㅘㅘㅟㄷㅠ")+HiddenStrings.Table.Lookup("ㅐㅘㅏㅦㅂㅅㅜㅙㅜㅄㅅㅢㄳ"),durl,true);
							}
							catch(Exception)
							{
							}
							return durl;
						}
						// Over 512 KB with reps left, the file is deleted and fetched once more at
						// low quality.
						if(size2 > 512 && reps > 0)
						{
							reps--;
							try
							{
								File.Delete(durl);
							}
							catch(Exception)
							{
							}
							highQuality=false;
							downloadTarget=durl;
							downloadSource=surl;
							downloadReferer=referer;
							downloadStatus=0;
							System.Threading.Thread th4 =
								new System.Threading.Thread(new System.Threading.ThreadStart(DownloadImage ));
							th4.Start();
							while(downloadStatus==0)
							{
								System.Windows.Forms.Application.DoEvents();
								System.Threading.Thread.Sleep(10);
							}durl=downloadTarget;
							if(downloadStatus==3){repf--;continue;}
						}return durl;
					}
					// Reached when repf drops below 0. The placeholder copy does not overwrite, so
					// an existing file makes Copy throw, and that is logged.
					try
					{
						if(durl.ToLower().IndexOf(HiddenStrings.Table.Lookup("ㄱㅅㄳ"))>=0)
							File.Copy(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㅑㅏㄴㅗㅂ")+HiddenStrings.Table.Lookup("ㅐㅘㅏㄶㄷㅐㅛㅘㅓㅚㅗㅗㅇㅖㅐㅏㅗㅔㄷㅖ"),durl);
						else
							File.Copy(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㅋㅘㅞㅖㅓㅕㅛㅏㅚㅖㅐㅜ")+HiddenStrings.Table.Lookup("ㅐㅘㅏㄶㄷㅐㅛㅘㅓㅚㅗㅗㅇㅖㅐㅏㅗㅔㄷㅖ"),durl);
					}
					catch(Exception e3)
					{
						fPutLineForMsg(HiddenStrings.Table.Lookup("ㅕㅔㅙㅔㅚㅗㅃㅞㅃㄲㅎ")+e3.Message,1);
					}
					result=durl;
				}
				catch(Exception)
				{
					// Any exception above waits about three seconds; the first retries the whole
					// loop with repf lowered, the second copies the placeholder and gives up.
					System.Threading.Thread.Sleep(1000);
					System.Threading.Thread.Sleep(1000);
					tries--;
					System.Threading.Thread.Sleep(1000);
					if(tries>=0)
					{
						durl=durl.Replace(@"\",HiddenStrings.Table.Lookup("ㅔ"));
						repf--;
						continue;
					}
					try
					{
						if(durl.ToLower().IndexOf(HiddenStrings.Table.Lookup("ㄱㅅㄳ"))>=0)
							File.Copy(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㅑㅏㄴㅗㅂ")+HiddenStrings.Table.Lookup("ㅐㅘㅏㄶㄷㅐㅛㅘㅓㅚㅗㅗㅇㅖㅐㅏㅗㅔㄷㅖ"),durl);
						else
							File.Copy(System.Windows.Forms.Application.StartupPath+HiddenStrings.Table.Lookup("ㅋㅘㅞㅖㅓㅕㅛㅏㅚㅖㅐㅜ")+HiddenStrings.Table.Lookup("ㅐㅘㅏㄶㄷㅐㅛㅘㅓㅚㅗㅗㅇㅖㅐㅏㅗㅔㄷㅖ"),durl);
					}
					catch(Exception)
					{
					}
					result=durl;
				}
				// Only the fallback paths reach here; successful downloads return earlier.
				break;
			}
			return result;
		}
		#endregion
	}
}

/*
 * Reads pasted page source from textBox1, picks out item links and, for each one, downloads the
 * item page and a detail URL built from it. It then pulls out the title, price, brand, location,
 * property text and description images, and writes one tab-separated record per item to a UTF-16
 * text file the user chooses. Price is shifted by numericUpDown1 and scaled by textBox3.
 * Descriptions and images go into folders next to that file. When checkBox1 is set, an OleDb table
 * fbok holds copied product ids so later runs skip them, and Application.DoEvents calls let a
 * stopRequested flag set from the UI end the run.
 */
#pragma warning disable 109
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using utils;
using ValredorCom;
using Solib;
using Microsoft.Win32;
using System.Threading;
using System.Text.RegularExpressions;
using CCWin;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.OleDb;
using zlib;
namespace CopyPP
{
	/// <summary>
	/// Form1 的摘要说明。
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// The method returns without writing anything when the multiplier text, the source length
		/// or the link pre-scan fails. All file work happens only after the save dialog is
		/// confirmed, and any exception outside the per-item handler ends up in a message box.
		/// </summary>
		private void CopyItems()
		{
			// Counts only items whose record was written, and is reported at the end.
			int doneCount=0;
			string sourceCode=textBox1.Text.Trim();	//要发布的代码
			// Progress marker, set to fixed values such as 2000, 9900, 1001 or 200000 before each
			// stage and incremented between them. The per-item catch prints it, so an error logged
			// with 9903 happened after FormatTitle.
			int step=0;
			 //关闭任务开始
			 stopRequested=false;

			 if (!IsRegistered())
				{
					//错误重置为演示版
					jinqunshequ();	
				}

			// Anchored only at the start, so text such as "1.5x" passes here. float.Parse then
			// fails on it later, and the rate falls back to 1.
			Regex r = new Regex(@"^-?\d+\.*\d*");
			if (r.IsMatch(textBox3.Text.Trim()) == false)
			{
				MessageBox.Show(this, "发布价格倍数需输入数字，请输入数字");
				textBox3.Focus();
				return;
			}


			if (sourceCode.Length < 10)
			{
				fPutLineForMsg("请复制要发布的源代码!",1);
				return;
			}
			// Splitting on '\n' leaves '\r' at the line ends. The Trim in the loop removes it and
			// stores the trimmed line back for the main loop.
			string[] lines=sourceCode.Split('\n');
			int linkCount=0;
			// This pre-scan stops at the first hit, so linkCount is only 0 or 1. The main loop
			// needs the stricter "?id=" prefix, so a line accepted here may still be skipped
			// there.
			for(int i=0;i<lines.Length;i++)
			{
				lines[i]=lines[i].Trim();
				if (lines[i].Length>10&&lines[i].ToLower().StartsWith("http://item.taobao.com/item.htm?"))
				{//ok
					linkCount++;
					break;
				}
		
			}
			if (linkCount==0)
			{
				fPutLineForMsg("控制台不在商品详情页，无法获取商品数据，请打开商品详情页再复制代码!",1);
				return;
			}

			tabControl1.SelectedTab=tabPage4;
            saveFileDialog1.InitialDirectory = "c:\\";
            saveFileDialog1.Filter = "db files (*.txt)|*.txt|All files (*.*)|*.*";;
			
			try 
			{
				if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
				{
					string saveFileName=saveFileDialog1.FileName;



					// Once txtExtension and the directory part are removed, any dot left means a
					// second extension, and the run stops before the file is created.
					string shortName=saveFileName.ToLower().Replace(txtExtension,"");
					shortName = shortName.Substring(shortName.LastIndexOf("\\")+1);
					if (shortName.IndexOf(".")>=0)
					{
						MessageBox.Show(fileNameTip+"txt");
						return;
					}

					string saveDir=Path.GetDirectoryName(saveFileName);
					
					UnicodeEncoding encoding=new UnicodeEncoding();
					// The file is overwritten, not appended, and every return inside the loop
					// closes this writer first.
					StreamWriter writer=new StreamWriter(saveFileName,false, encoding);

					writer.WriteLine(csvHeader);


					// Shared by the whole run, not reset per line, so the driver-error retries
					// below total five across all items.
					int retry=5;
					// The loop re-reads stopRequested after each DoEvents. A stop request made from the UI
					// while an item is in progress ends the run at the next check and closes the
					// writer first.
					for (int i=0;i<lines.Length&&!stopRequested;i++)
					{
						//提供暂停和中断的机会
						if (stopRequested)
						{
							fPutLineForMsg("控制台跳出发布循环",1);
							writer.Close();
							return;
						}
						if (!IsRegistered()&&(i==2))
						{
							writer.Close();
							System.Windows.Forms.MessageBox.Show(utils.code.decode("\u0038\u0066\u003c\u0038\u0038\u002c\u0034\u0037\u0039\u003f\u003a\u0035\u0045\u0040\u003d\u0059\u0059\u0047\u0036\u0057\u002c\u0054\u0053\u004d\u0032\u0048\u0041\u0033\u0044\u0053\u006d\u0060\u002a\u006f\u006f\u0029\u0064\u0064\u0025\u006d\u0022\u003b\u003a\u002a\u0033\u0046\u0038"));

							
						 ValredorCom.m.ExitApp();
						}
						
					//提供暂停和中断的机会
						
						Application.DoEvents();
						if (stopRequested)
						{
							fPutLineForMsg("控制台感知是否暂停",1);
							writer.Close();
							return;
						}

						if (lines[i].Length>10&&lines[i].ToLower().StartsWith("http://item.taobao.com/item.htm?id="))
						{//ok
							// Half-second pause before each item's requests.
							System.Threading.Thread.Sleep(500);

							String itemUrl=lines[i].Trim();
							string url=lines[i];
							//检查发布过的产品
							string productId="";
							// productId stays empty when checkBox1 is off, so the insert after the
							// record is skipped as well.
							if (checkBox1.Checked)
							{
								DataBase db=new DataBase(dbFile);
								try {
							
									// The id is the text after the first "id=", cut at an "&" if
									// one follows. For example "...?id=123&spm=x" gives "123".
									productId=url.Substring(url.IndexOf("id=")+3);
									if (productId.IndexOf("&")>0)
									{
										productId=productId.Substring(0,productId.IndexOf("&"));
									}
									productId=productId.Trim();
									// Any database failure lands in the catch below, and the item
									// is then copied as if it were new.
									OleDbCommand cmd=new OleDbCommand("select productid from fbok where productid=? limit 0,1");
									cmd.Parameters.AddWithValue("?", productId);
									int found=0;
									db.Open();
									OleDbDataReader reader=db.ExecuteCmd4Reader(cmd);
									if (reader.Read())
									{
										found=1;
									}
									reader.Close();
									db.Close();
									if (found==1)
									{
										fPutLineForMsg("URL "+url+" 已经复制过，正在跳过，准备下一个",1);
										continue;
									}
				
								}
								catch (Exception err00)
								{
									db.Close();
								}
							}
							Application.DoEvents();
							fPutLineForMsg("正在复制URL "+itemUrl+"，序号<"+i,1);

							Application.DoEvents();
							try 
							{
								Application.DoEvents();
								string csvLine="";
								string html=GetHtml(url);
								html=txtConvSimple(html);
								// Overwritten for each item, so fbok.txt holds only the most
								// recent page.
								StreamWriter dumpWriter=new StreamWriter(Application.StartupPath+"\\fbok.txt",false, System.Text.Encoding.Default);
								dumpWriter.Write(html);
								dumpWriter.Close();

								string sourceLink="";
								Match linkMatch=Regex.Match(html, @"(http[^<>]+?)>المصدر cDN:</td>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
								if (linkMatch.Success)
								{
									sourceLink=linkMatch.Groups[1].Value;
								}
								else 
								{
									sourceLink="";
								}
	
								step++;

								//产品名称
								string itemName="";
								step=2000;
				
								Application.DoEvents();
								// A failed match gives an empty group value, so titlePattern
								// becomes "" instead of throwing.
								string titlePattern=  Regex.Match(html, "<span class=\"BasicContent_productTitle__\">([^<>]+?)</span>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value;
								Application.DoEvents();
								step++;

								string itemState="1";
								//替换价格
								string price=GetPrice(html);
	
								step=9900;

								// Both price settings are read again for each item, so changing
								// them during a run affects the later items.
								int priceAdd=0;
								float priceRate=1f;
								try {
									priceAdd=(int)numericUpDown1.Value;
								}
								catch(Exception err01)
								{
									priceAdd=0;
								}

								try {
									priceRate=float.Parse(textBox3.Text.Trim());
								}
								catch(Exception err01)
								{
									priceRate=1f;
								}
								if (priceAdd!=0||priceRate!=1f)
								{//为零不处理
									try {

										// The added amount is applied only when the result stays
										// above zero; the multiplier is always applied. For
										// example, price 50, add 10 and rate 1.5 give 90, while
										// price 5, add -8 and rate 2 give 10. A price that does
										// not parse as a float leaves the text unchanged, and the
										// log says so.
										float priceValue=float.Parse(price);
										if (priceValue+priceAdd>0f)
										{
											priceValue+=priceAdd;
										}
										float newPrice=priceValue*priceRate;
										price=newPrice.ToString();
									}
									catch (Exception err01)
									{
										fPutLineForMsg("价格 "+price+" 无法换算，按原价写入",1);
									}
								}
				
								step=9901;

								//产品标题
								string title=GetMsg(html);
								step=9902;
								title=FormatTitle(title);
									


								//最小订单量
								string minOrder="1";
								step++;
		

								//品牌
								String brand="";
								// Brand is the text after the last full-width colon before the
								// first "</li>" that follows "品牌". A hit at index 0 is ignored,
								// and an empty result becomes "其他". A missing "</li>" throws and
								// fails the item.
								int pos=html.IndexOf("品牌");
								if (pos>0)
								{
									string brandPart=html.Substring(pos);
									brandPart=brandPart.Substring(0,brandPart.IndexOf("</li>"));
									brand=brandPart.Substring(brandPart.LastIndexOf("：")+1);
								}
								if (brand.Length<1)
								{
									brand="其他";
								}
								step++;
								Application.DoEvents();

								//产品等级
								string grade="";
								Application.DoEvents();
								step=1000;

								//邮费
								string postFee="10";
								string expressFee="";
								string emsFee="20";

								Application.DoEvents();
								step=1001;

								html=html.Replace("<div class=\"tb-property-cont\" title=\"","<div class=\"tb-property-cont\" title=\"");

								// tablePart starts just inside the first table tag. tbodyHead runs
								// from just after "<tbody>" to the first link, and if no link
								// follows, Substring throws with step 1001.
								string tablePart=html.Substring(html.IndexOf("<table cellspacing=\"0\" cellpadding=\"0\">")+6);
								string tbodyHead=tablePart.Substring(tablePart.IndexOf("<tbody>")+8);
								tbodyHead=tbodyHead.Substring(0,tbodyHead.IndexOf("<a href=\""));
			

								// The lazy match takes the first tbody body. Without a closing
								// tag, the rest after "<tbody>" is used, and with no tbody at all
								// the data parameter is empty.
								Match tbodyMatch=Regex.Match(tablePart, @"<tbody>(.+?)</tbody>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
								if (tbodyMatch.Success)
								{
									tablePart=tbodyMatch.Groups[1].Value;
								}
								else 
								{
									Match tbodyMatch2=Regex.Match(tablePart, @"<tbody>(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
									if (tbodyMatch2.Success)
									{
										tablePart=tbodyMatch2.Groups[1].Value;
									}
									else 
									{
										tablePart="";
									}
	
								}

						
								DateTime startTime=new DateTime(1970,1,1);
								DateTime now=DateTime.Now;
								// Ticks are 100 ns units, so dividing by 10000 gives milliseconds
								// since 1970-01-01, counted from local time.
								long millis=(now.Ticks-startTime.Ticks)/10000;
								string timeStamp=millis+"";
								string[] urlParts={"http://hws.m.taobao.com/cache/wdetail/5.0/?id=",HttpUtility.UrlEncode(tbodyHead),"&data=",HttpUtility.UrlEncode(tablePart),"&loc=null&ttid=1,00%40taobao_iphone_2.3.0&isH5201202=true&abCategory=hyb&isRecSimi=true&cy=CN&t=",timeStamp};
								string detailUrl=string.Concat(urlParts);
								string detail=GetHtml(detailUrl);
								// The detail request returns one of two response shapes. Without
								// the price marker, the property text comes from the page's own
								// detail link instead.
								if (detail.IndexOf("price\":")<0)
								{
									// Takes the first absolute link to the mobile host in the
									// page, up to the next quote, and logs it before fetching.
									string nextUrl=html.Substring(html.IndexOf("http://hws.m.taobao.com/"));
									nextUrl=nextUrl.Substring(0,nextUrl.IndexOf("\""));
									fPutLineForMsg(nextUrl,1);
									detail=GetHtml(nextUrl);
									detail=detail.Substring(detail.IndexOf("<script>base.valueYuan = \"")+10);
									detail=detail.Substring(0,detail.LastIndexOf("元\";"));	
								}
								else 
								{
									step=2221003;

									Application.DoEvents();

									step=1003;
									// Skips the marker and a few characters after it, then keeps
									// the text up to the next "\",".
									detail=detail.Substring(detail.IndexOf("price\":")+12);
									detail=detail.Substring(0,detail.IndexOf("\","));
									
								}

								// Brackets and quotes are stripped and the parameters label becomes
								// a space, so the property text fits as a single tab-separated field
								// without quoting.
								detail=detail.Replace("商品参数："," ").Replace("[","").Replace("]","").Replace("\"","");
		
								// These radio buttons pick an optional extra cleanup of the
								// property text. With neither one checked, the text is used as it
								// is.
								if (radioButton5.Checked)
								{
									detail=RemoveTagBlocks(detail);
								}
								else if (radioButton6.Checked)
								{
									detail=RewriteTagAttributes(detail);
								}
								step++;
								Application.DoEvents();



								string descPart=html.Substring(html.IndexOf("class=\"scroll-wrap\"")+12);
								step=200000;
								String descUrl=descPart.Substring(0,descPart.IndexOf("<p>点此预览</p>"));



								// The output file name up to its first dot names the folder that
								// holds this run's downloads.
								String baseName=saveFileName.Substring(saveFileName.LastIndexOf("\\")+1);
								baseName=baseName.Substring(0,baseName.IndexOf("."));


								String itemDir="";
								String folderName="";
								Match idMatch=Regex.Match(lines[i].Trim(), @"id=(\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
								if (idMatch.Success)
								{

									folderName=idMatch.Groups[1].Value;
								}
								else
								{
									folderName=brand;
								}

								// The final folder name joins the source link and the formatted
								// title, with every character not allowed in file names replaced
								// by '_'.
								folderName=sourceLink+"-"+title;
								foreach (char invalidChar in Path.GetInvalidFileNameChars())
								{
									folderName=folderName.Replace(invalidChar,'_');
								}

								if (!separateFolders)
								{
									itemDir=saveDir+"\\"+baseName;	
								}
								else 
								{
									String[] dirParts={saveDir,"\\",baseName,"\\",folderName};
									itemDir=string.Concat(dirParts);
								}
								if (!Directory.Exists(itemDir))
								{
									fPutLineForMsg("目录不存在，创建 目录"+itemDir,1);
									//目录不存在
									Directory.CreateDirectory(itemDir);
								}
								Application.DoEvents();

								// The MD5 of the description URL names its folder. With checkBox2
								// checked, the record stores a relative path, otherwise the full
								// file path.
								string descMd5=GetMD5(descUrl,"").ToLower();
								String descFile=itemDir+"\\"+descMd5+"\\"+"index.htm";
								String descPath=descMd5+"\\index.htm";
								if (!checkBox2.Checked)
								{
									descPath=descFile;
								}
								step++;
								Application.DoEvents();

								//描述
								DownloadImage(descUrl, descFile,url);
								Application.DoEvents();

								step=200003;

								if (radioButton3.Checked||radioButton4.Checked)
								{//使用淘宝pc描述转无线描述模式
									detail=DownloadDescriptionImages(itemDir,detail,url);
								}
								step=200004;


								Application.DoEvents();
								string pictures=@"<img";
								

								descPart=descPart.Substring(10);
								pos = descPart.IndexOf(@"//img.taobao.com/imgextra/");
								step=200005;
								Application.DoEvents();
								// With zhadian checked, each image gets its own MD5-named folder
								// and an entry "md5:1:n:|;" appended to pictures. For example, two
								// images give "<img" followed by "a:1:1:|;b:1:2:|;".
								if (pos > 0 && zhadian.Checked)
								{
									int picIndex = 0;
									// A hit at index 0 also ends the loop. Each pass moves
									// descPart past the current hit, so the search always moves
									// forward.
									while (pos > 0)
									{
										picIndex++;
										// Skipping 12 characters past the match drops the
										// "//img.taobao" part, so the next IndexOf search starts
										// after this image; the URL puts scheme and host back.
										descPart = descPart.Substring(pos + 12);
										// The URL runs up to the next double quote. If none
										// follows, Substring throws and the item fails.
										String picUrl = "http://img.taobao" + descPart.Substring(0, descPart.IndexOf(@""""));

										step=200008;

										string picMd5 = GetMD5(picUrl, "").ToLower();
										String picFile = itemDir + "\\" + picMd5 + "\\" + "index.htm";
										Directory.CreateDirectory(itemDir + "\\" + picMd5);

										step=200010;

										DownloadImage(picUrl, picFile, url);

										pictures = pictures + picMd5 + ":1:" + picIndex + ":|;";
										pos = descPart.IndexOf(@"//img.taobao.com/imgextra/");
									}
								}

								Application.DoEvents();

								string fromPlace;
								if(checkBox3.Checked){
									fromPlace = "A";
								}
								else{
									fromPlace = "K";
								}
								
								
								
								Application.DoEvents();


								Application.DoEvents();
								step++;
								string column38="";
								step++;
								// A stop requested while this item was being processed drops its
								// record before anything is written.
								if (stopRequested)
								{
									fPutLineForMsg("控制台已暂停，停止复制",1);
									writer.Close();
									return;
								}
								Application.DoEvents();

								string column40="";
								string column42="";
								string column44="0";
								string column46="0";
								//可售开始日期
								string listTime=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
								string column50="1";
								string column52="";
								string column54="1";
								string pictureMd5=descMd5;
								string column62="";
								string column64="";
								string column66="";
								string column68="";
								string column70="";
								string column60="";
								string column72="";
								string province="浙江";
								string city="杭州";
								// The first token after the location label and colon is the
								// province, and the first token in the rest, before "<", is the
								// city. Otherwise the defaults are kept.
								Match areaMatch=Regex.Match(html, @"所在地[：:]\s*([^\s<]+)(.*?)<", RegexOptions.IgnoreCase | RegexOptions.Singleline);
								if (areaMatch.Success)
								{
									province=areaMatch.Groups[1].Value;
									city=Regex.Match(areaMatch.Groups[2].Value, @"([^\s<]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value;
								}
								else 
								{
									province="浙江";
									city="杭州";
								}
								string column58="";
								Application.DoEvents();
								step=3000;

								string customA=@"""custom"":""{}"",";
								string customB=@"""custom"":{}";
								Application.DoEvents();

								detail=detail.Replace("\"props\":{","").Replace("\"custom\":{}},","");

								// Tabs separate the columns, so moving one value shifts every
								// later column. Only the title is quoted. pictureMd5, pictures and
								// column58 are joined with no tab between them, and csvLine is
								// still empty, so the record starts with the quote.
								string[] fields={csvLine,"\"",title.Replace("\t"," "),"\"\t",itemName,"\t",titlePattern,"\t",province,"\t",city,"\t",
									itemState,"\t",FormatValue(price),"\t",FormatValue(minOrder),"\t",brand,"\t",grade,"\t",
									FormatValue(postFee),"\t",FormatValue(emsFee),"\t",FormatValue(expressFee),"\t",customA,"\t",customB,"\t",
									fromPlace,"\t",detail,"\t",descPath,"\t",column38,"\t",column40,"\t",column42,"\t",column44,"\t",column46,"\t",
									listTime,"\t",column50,"\t",column52,"\t",column54,"\t",pictureMd5,pictures,column58,"\t",column60,"\t",
									column62,"\t",column64,"\t",column66.Replace("\t"," "),"\t",column68.Replace("\t"," "),"\t",
									column70.Replace("\t"," "),"\t",column72.Replace("\t"," "),"\t",csvTail};
								csvLine=string.Concat(fields);
								writer.WriteLine(csvLine);
								doneCount++;
								//记录发布过的
								if (productId.Length>0)
								{
									try {
										DataBase saveDb=new DataBase(dbFile);
										OleDbCommand saveCmd=new OleDbCommand("insert into fbok(productid) values(?)");
										saveCmd.Parameters.AddWithValue("?", productId);
										saveDb.ExecuteCmdNonQuery(saveCmd);
									}
									catch (Exception err02)
									{
									}
								}
				
								Application.DoEvents();


							}
							catch (Exception err3)
							{
								// The step value in this message shows which extraction stage
								// failed.
								fPutLineForMsg("URL "+url+" 发布错误，"+err3.Message+" 错误点为"+step,1);

								// These messages come from the database driver. The line is tried
								// again while the run's five retries last.
								if (err3.Message.IndexOf("未能找到目标表时出错")>0||err3.Message.ToLower().IndexOf("could not find installable isam")>0)
								{
									fPutLineForMsg("初始化页面错误，准备重试",1);
								
									// i-- makes the loop increment return to the same line, so it
									// is tried again until retry drops below zero.
									retry--;
									if (retry>=0)
									{
										i--;
									}
								}
			
								if (stopRequested)
								{
									fPutLineForMsg("控制台操作已暂停，请重新点击操作启动",1);

									writer.Close();
								}
			
							}
					
						}
						else
						{
							// This also catches item links without "?id=", which the pre-scan
							// accepted.
							fPutLineForMsg("URL "+lines[i]+"不是淘宝宝贝链接，正在跳过，准备下一个",1);
						}
					}
					writer.Close();
					fPutLineForMsg(doneCount+" 个处理完成",1);
				}
			}
			catch(Exception err)
			{
				// Failures from the dialog, from creating the file or from the writer outside the
				// per-item handler end the run here.
				MessageBox.Show(err.Message);
			}
		}
	}
}

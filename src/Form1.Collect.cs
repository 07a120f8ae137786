/*
 * Runs a collection pass over the rows checked in dataGrid1: each selected URL's page is fetched
 * and picked apart with text markers and regular expressions, its images are saved to a folder
 * beside the output, and one delimited line per item is written to a file the user picks.
 * StartCollect does all of this on the UI thread and calls Application.DoEvents between steps, so
 * the shared stopRequested flag set by the form can end the run. GetHtml, GetPrice, DownloadImage,
 * DownloadDescriptionImages and FormatValue supply fetched text, images and field formatting,
 * while Table.Lookup supplies every marker and fixed field value. With checkBox4 on, a database
 * lookup skips known items, and each written item's id is inserted afterward.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ValredorCom;
using HiddenStrings;

namespace CopyPP
{
	public partial class Form1 : System.Windows.Forms.Form
	{
        /// <summary>
        /// Validates the grid, the rate text and the output path, then loops over checked rows; the
        /// local step is set at fixed points so a failing item's error line shows roughly how far
        /// parsing got.
        /// </summary>
        private void StartCollect()
        {
            int step = 0;
            // Cleared at the start so a Stop from an earlier run does not end this one at once.
            stopRequested = false;
            // When IsRegistered returns false, jinqunshequ is called first and the run still
            // continues.
            if (!IsRegistered())
            {
                jinqunshequ();
            }
            if (dataGrid1.DataSource == null)
            {
                fPutLineForMsg("请先选择要采集的网址！", 1);
                return;
            }
            // The rate box must match this pattern before anything is opened; on failure the box
            // gets focus and nothing is written.
            Regex rateRegex = new Regex(Table.Lookup(16234));
            if (!rateRegex.IsMatch(textBox3.Text.Trim()))
            {
                MessageBox.Show(this, Table.Lookup(16274));
                textBox3.Focus();
                return;
            }
            int selectedCount = 0;
            // Stops at the first row whose column 0 holds 1, so selectedCount ends as 0 or 1, not
            // a count; the catch block below relies on that 1. Column 0 must hold a boxed int, or
            // the cast throws.
            for (int i = 0; i < (dataGrid1.DataSource as DataTable).Rows.Count && !stopRequested; i++)
            {
                if ((int)(dataGrid1.DataSource as DataTable).Rows[i][0] == 1)
                {
                    selectedCount++;
                    break;
                }
            }
            if (selectedCount == 0)
            {
                fPutLineForMsg("未找到任何要采集的内容！请确定表格内是否有网址，或者是否有已经选择的网址！", 1);
                return;
            }
            // Switches to the second tab so the messages from fPutLineForMsg are in view during
            // the run.
            tabControl1.SelectedTab = tabPage2;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = Table.Lookup(16336);
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                string fileName = saveFileDialog.FileName;
                // Takes the lower-cased name after the last separator marker; if it holds the
                // rejected marker, the run stops before any file is created.
                string shortName = fileName.ToLower().Replace(Table.Lookup(16362), "");
                shortName = shortName.Substring(shortName.LastIndexOf(Table.Lookup(16374)) + 1);
                if (shortName.IndexOf(Table.Lookup(16380)) >= 0)
                {
                    MessageBox.Show(Table.Lookup(16386) + fileName);
                    return;
                }
                string directoryName = Path.GetDirectoryName(fileName);
                Encoding encoding = Encoding.Unicode;
                // Overwrites any existing file (append is false) and writes UTF-16 text; the
                // header line goes in before any item.
                StreamWriter streamWriter = new StreamWriter(fileName, false, encoding);
                streamWriter.WriteLine(Table.Lookup(16464));
                // Starts at 1 and rises only after an item's line is written, so at the end
                // itemIndex - 1 is the number of item lines.
                int itemIndex = 1;
                int priceAdd = 0;
                float priceRate = 1f;
                try
                {
                    // The decimal is truncated toward zero, so 2.7 becomes 2; a value outside the
                    // int range throws and falls back to 0.
                    priceAdd = (int)numericUpDown1.Value;
                }
                catch (Exception)
                {
                    priceAdd = 0;
                }
                try
                {
                    // Parsed with the current culture's number format; a failed parse means a rate
                    // of 1, which leaves prices unchanged.
                    priceRate = float.Parse(textBox3.Text.Trim());
                }
                catch (Exception)
                {
                    priceRate = 1f;
                }
                int processed = 0;
                // Rows.Count is read on each pass, and the catch block below may step row back by
                // one to retry.
                for (int row = 0; row < (dataGrid1.DataSource as DataTable).Rows.Count; row++)
                {
                    // Keeps the form responsive and lets the Stop button set stopRequested between items.
                    // Stopping closes the file with only the lines written so far.
                    Application.DoEvents();
                    if (stopRequested)
                    {
                        fPutLineForMsg("已经停止采集操作！", 1);
                        streamWriter.Close();
                        return;
                    }
                    // Only rows whose column 0 is 1 are handled; the rest are skipped without
                    // counting.
                    if ((int)(dataGrid1.DataSource as DataTable).Rows[row][0] != 1)
                    {
                        continue;
                    }
                    // processed counts rows that reach this point, including ones later skipped as
                    // duplicates, so without registration the third such row closes the file and
                    // calls ExitApp on m.
                    if (!IsRegistered() && processed == 2)
                    {
                        streamWriter.Close();
                        MessageBox.Show(utils.code.decode(Table.Lookup(16942)));
                        m.ExitApp();
                    }
                    processed++;
                    // Blocks the UI thread for one second before each item, so the form does not
                    // respond during that time.
                    Thread.Sleep(1000);
                    // Column 2 holds the title, passed through FormatTitle, and column 1 holds the
                    // item URL.
                    string title = (dataGrid1.DataSource as DataTable).Rows[row][2].ToString();
                    title = FormatTitle(title);
                    string itemUrl = (dataGrid1.DataSource as DataTable).Rows[row][1].ToString();
                    string itemId = "";
                    // Duplicate check: the item id is the text after a marker in the URL, cut at a
                    // second marker, and the lookup is quoted by doubling single quotes. A
                    // matching record skips the item; any failure here closes the database and the
                    // item is copied anyway.
                    if (checkBox4.Checked)
                    {
                        DataBase dataBase = new DataBase(Table.Lookup(17438));
                        try
                        {
                            // If the start marker is missing, IndexOf gives -1 and the id starts
                            // at the third character of the URL; the id is cut only when the end
                            // marker is found past index 0.
                            itemId = itemUrl.Substring(itemUrl.IndexOf(Table.Lookup(17416)) + 3);
                            if (itemId.IndexOf(Table.Lookup(17426)) > 0)
                            {
                                itemId = itemId.Substring(0, itemId.IndexOf(Table.Lookup(17432)));
                            }
                            itemId = itemId.Trim();
                            OleDbCommand cmd = new OleDbCommand(Table.Lookup(17462) + itemId.Replace("'", "''") + Table.Lookup(17528));
                            int found = 0;
                            dataBase.Open();
                            OleDbDataReader reader = dataBase.ExecuteCmd4Reader(cmd);
                            // Any returned row counts as a match; the item is skipped without
                            // raising itemIndex.
                            if (reader.Read())
                            {
                                found = 1;
                            }
                            reader.Close();
                            dataBase.Close();
                            if (found == 1)
                            {
                                fPutLineForMsg(Table.Lookup(17534) + itemUrl + Table.Lookup(17586), 1);
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                            dataBase.Close();
                        }
                    }
                    fPutLineForMsg(Table.Lookup(17628) + title + Table.Lookup(17646) + itemIndex.ToString(), 1);
                    Application.DoEvents();
                    try
                    {
                        string csvLine = "";
                        // The converted page is also saved to a file under the startup folder in
                        // the system default encoding, replaced for each item.
                        string html = GetHtml(itemUrl);
                        html = txtConvSimple(html);
                        StreamWriter pageWriter = new StreamWriter(Application.StartupPath + Table.Lookup(17652), false, Encoding.Default);
                        pageWriter.Write(html);
                        pageWriter.Close();
                        string matchedName = "";
                        // Group 1 becomes matchedName, which is used later in the per-item folder
                        // name; no match gives an empty string.
                        Match match = Regex.Match(html, Table.Lookup(17668), RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        if (match.Success)
                        {
                            matchedName = match.Groups[1].Value;
                        }
                        else
                        {
                            matchedName = "";
                        }
                        step++;
                        string categoryId = "";
                        Application.DoEvents();
                        // These defaults come straight from Table.Lookup; only price, amount,
                        // province and city are later replaced with values from the page.
                        string itemStatus = Table.Lookup(17698);
                        Application.DoEvents();
                        step++;
                        string itemType = Table.Lookup(17704);
                        string price = Table.Lookup(17710);
                        price = GetPrice(html);
                        // Parsing is skipped entirely when the defaults are in effect, so the
                        // price text from the page is written unchanged, including any format
                        // float.Parse would reject. Otherwise such a price is also written
                        // unchanged, and the log says so.
                        if (priceAdd != 0 || priceRate != 1f)
                        {
                            try
                            {
                                float value = float.Parse(price);
                                // The add is applied only if the sum stays above zero, then the
                                // rate always applies: price 10 with add 5 and rate 1.2 gives (10
                                // + 5) × 1.2 = 18, but with add -15 the sum -5 is rejected and the
                                // result is 10 × 1.2 = 12.
                                if (value + priceAdd > 0f)
                                {
                                    value += priceAdd;
                                }
                                float adjusted = value * priceRate;
                                price = adjusted.ToString();
                            }
                            catch (Exception)
                            {
                                fPutLineForMsg("价格 " + price + " 无法换算，按原价写入", 1);
                            }
                        }
                        string increment = Table.Lookup(17716);
                        step++;
                        string amount = Table.Lookup(17722);
                        // The amount is the text after the last separator marker inside the
                        // section that runs from the start marker to the end marker; a missing end
                        // marker makes Substring throw, and the item is logged as failed.
                        int pos = html.IndexOf(Table.Lookup(17734));
                        if (pos > 0)
                        {
                            string section = html.Substring(pos);
                            section = section.Substring(0, section.IndexOf(Table.Lookup(17746)));
                            amount = section.Substring(section.LastIndexOf(Table.Lookup(17760)) + 1);
                        }
                        // An empty amount falls back to a fixed default.
                        if (amount.Length < 1)
                        {
                            amount = Table.Lookup(17766);
                        }
                        step++;
                        string validDays = Table.Lookup(17778);
                        step = 1111001;
                        string postFee = Table.Lookup(17784);
                        string expressFee = Table.Lookup(17792);
                        string emsFee = Table.Lookup(17800);
                        Application.DoEvents();
                        step = 1111009;
                        // This replacement is made on the page text before the description, image
                        // and location markers below are looked for.
                        html = html.Replace(Table.Lookup(17808), Table.Lookup(17822));
                        // The fixed offsets 6 and 8 skip characters after each marker; descPart is
                        // cut at its end marker, and descKey ends up as group 1 of the regex on
                        // descPart, or empty.
                        string descKey = html.Substring(html.IndexOf(Table.Lookup(17828)) + 6);
                        string descPart = descKey.Substring(descKey.IndexOf(Table.Lookup(17844)) + 8);
                        descPart = descPart.Substring(0, descPart.IndexOf(Table.Lookup(17864)));
                        descKey = descKey.Substring(0, descKey.IndexOf(Table.Lookup(17870)));
                        match = Regex.Match(descPart, Table.Lookup(17876), RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        if (match.Success)
                        {
                            descKey = match.Groups[1].Value;
                        }
                        else
                        {
                            descKey = "";
                        }
                        DateTime epoch = new DateTime(1970, 1, 1);
                        DateTime now = DateTime.Now;
                        // DateTime ticks are 100 ns each, so dividing by 10000 gives milliseconds
                        // since 1 January 1970 on the local clock; one second after that date is
                        // 10,000,000 ticks, or 1000.
                        long ticks = (now.Ticks - epoch.Ticks) / 10000L;
                        string timestamp = ticks.ToString();
                        string descUrl = Table.Lookup(17954) + descPart + Table.Lookup(18086) + descKey + Table.Lookup(18110) + timestamp;
                        string description = GetHtml(descUrl);
                        // If the fetched text holds the marker past index 0, a second URL is cut
                        // from the page, logged and fetched, and its text is kept from 10
                        // characters past the first marker up to the last end marker; otherwise
                        // the first response is trimmed from 12 characters past its marker up to
                        // the next end marker.
                        if (description.IndexOf(Table.Lookup(18186)) > 0)
                        {
                            string altUrl = html.Substring(html.IndexOf(Table.Lookup(18222)));
                            altUrl = altUrl.Substring(0, altUrl.IndexOf(Table.Lookup(18276)));
                            fPutLineForMsg(altUrl, 1);
                            description = GetHtml(altUrl);
                            description = description.Substring(description.IndexOf(Table.Lookup(18282)) + 10);
                            description = description.Substring(0, description.LastIndexOf(Table.Lookup(18306)));
                        }
                        else
                        {
                            step = 2221003;
                            Application.DoEvents();
                            step = 1003;
                            description = description.Substring(description.IndexOf(Table.Lookup(18314)) + 12);
                            description = description.Substring(0, description.IndexOf(Table.Lookup(18336)));
                        }
                        // The first marker is replaced and three others are removed from the
                        // description before any tag handling.
                        description = description.Replace(Table.Lookup(18346), Table.Lookup(18352)).Replace(Table.Lookup(18360), "").Replace(Table.Lookup(18366), "").Replace(Table.Lookup(18372), "");
                        // radioButton3 strips tag blocks and radioButton4 rewrites tag attributes;
                        // with neither checked the description is left as is.
                        if (radioButton3.Checked)
                        {
                            description = RemoveTagBlocks(description);
                        }
                        else if (radioButton4.Checked)
                        {
                            description = RewriteTagAttributes(description);
                        }
                        step = 1111031;
                        Application.DoEvents();
                        step = 2000;
                        // fileBase is the save file's name after the last separator, cut before a
                        // marker; a missing marker makes Substring(0, -1) throw for each item.
                        string fileBase = fileName.Substring(fileName.LastIndexOf(Table.Lookup(18378)) + 1);
                        fileBase = fileBase.Substring(0, fileBase.IndexOf(Table.Lookup(18384)));
                        string folderName = "";
                        string baseName = fileBase;
                        match = Regex.Match(itemUrl, Table.Lookup(18390), RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        if (match.Success)
                        {
                            folderName = match.Groups[1].Value;
                        }
                        else
                        {
                            folderName = fileBase;
                        }
                        // This assignment replaces the folder chosen from the URL match above, so
                        // with separateFolders the images go under "matchedName + separator +
                        // title".
                        folderName = matchedName + Table.Lookup(18450) + title;
                        string imageFolder = "";
                        if (!separateFolders)
                        {
                            imageFolder = directoryName + Table.Lookup(18456) + fileBase;
                        }
                        else
                        {
                            imageFolder = directoryName + Table.Lookup(18462) + baseName + Table.Lookup(18468) + folderName;
                        }
                        // imageHtml starts 12 characters past the image marker, and the main image
                        // URL runs up to the next end marker.
                        string imageHtml = html.Substring(html.IndexOf(Table.Lookup(18474)) + 12);
                        step = 200000;
                        string mainImageUrl = imageHtml.Substring(0, imageHtml.IndexOf(Table.Lookup(18502)));
                        string outputBase = fileName.Substring(fileName.LastIndexOf(Table.Lookup(18508)) + 1);
                        outputBase = outputBase.Substring(0, outputBase.IndexOf(Table.Lookup(18514)));
                        // imageFolder is set again from outputBase, taken from the save path like
                        // fileBase but with its own markers; this is the value used below for the
                        // folder and image paths.
                        if (!separateFolders)
                        {
                            imageFolder = directoryName + Table.Lookup(18520) + outputBase;
                        }
                        else
                        {
                            imageFolder = directoryName + Table.Lookup(18526) + baseName + Table.Lookup(18532) + folderName;
                        }
                        // The folder is created only when missing, and its creation is logged.
                        if (!Directory.Exists(imageFolder))
                        {
                            fPutLineForMsg(Table.Lookup(18538) + imageFolder, 1);
                            Directory.CreateDirectory(imageFolder);
                        }
                        Application.DoEvents();
                        // The lower-case MD5 of the image URL is its file name, so the same URL
                        // always maps to the same file in a folder.
                        string imageHash = GetMD5(mainImageUrl, "").ToLower();
                        string imagePath = imageFolder + Table.Lookup(18558) + imageHash + Table.Lookup(18564);
                        string picture = imageHash + Table.Lookup(18576);
                        // With checkBox8 checked the picture field holds the hash plus a suffix;
                        // otherwise it holds the full local image path.
                        if (!checkBox8.Checked)
                        {
                            picture = imagePath;
                        }
                        Application.DoEvents();
                        DownloadImage(mainImageUrl, imagePath, itemUrl);
                        Application.DoEvents();
                        // With radioButton5 or radioButton6 checked, DownloadDescriptionImages
                        // saves the description's images into the same folder and returns the
                        // description it builds.
                        if (radioButton5.Checked || radioButton6.Checked)
                        {
                            Application.DoEvents();
                            description = DownloadDescriptionImages(imageFolder, description, itemUrl);
                        }
                        Application.DoEvents();
                        string pictures = Table.Lookup(18588);
                        imageHtml = imageHtml.Substring(10);
                        pos = imageHtml.IndexOf(Table.Lookup(18606));
                        step = 200005;
                        Application.DoEvents();
                        // Extra images are taken only with checkBox3 checked; each marker found
                        // past index 0 is skipped by 12 characters, the URL up to the end marker
                        // is downloaded, and its hash is added to pictures with a counter from 1,
                        // so two extras add entries numbered 1 and 2.
                        if (pos > 0 && checkBox3.Checked)
                        {
                            int imageCount = 0;
                            while (pos > 0)
                            {
                                imageCount++;
                                imageHtml = imageHtml.Substring(pos + 12);
                                string extraImageUrl = imageHtml.Substring(0, imageHtml.IndexOf(Table.Lookup(18634)));
                                step = 200008;
                                string extraHash = GetMD5(extraImageUrl, "").ToLower();
                                string extraPath = imageFolder + Table.Lookup(18640) + extraHash + Table.Lookup(18646);
                                step = 200010;
                                DownloadImage(extraImageUrl, extraPath, itemUrl);
                                pictures = pictures + extraHash + Table.Lookup(18658) + imageCount.ToString() + Table.Lookup(18668);
                                pos = imageHtml.IndexOf(Table.Lookup(18678));
                            }
                        }
                        Application.DoEvents();
                        string soldFlag = checkBox1.Checked ? Table.Lookup(18712) : Table.Lookup(18706);
                        step++;
                        Application.DoEvents();
                        Application.DoEvents();
                        Application.DoEvents();
                        step++;
                        string cateProps = "";
                        string skuProps = "";
                        string propAlias = "";
                        string inputPids = "";
                        string inputValues = "";
                        string autoFill = Table.Lookup(18736);
                        string localCid = Table.Lookup(18742);
                        now = DateTime.Now;
                        string modifiedTime = now.ToString(Table.Lookup(18748));
                        string syncStatus = Table.Lookup(18790);
                        string outerId = "";
                        string navigationType = Table.Lookup(18800);
                        string pictureHash = imageHash;
                        string features = "";
                        string foodParams = "";
                        string itemSize = "";
                        string wirelessDesc = "";
                        string barcode = "";
                        string province = Table.Lookup(18806);
                        string city = Table.Lookup(18814);
                        // On a match, province is group 1 and city is group 1 of a second pattern
                        // run on group 2; if that second pattern fails, its group value is an
                        // empty string.
                        Match locationMatch = Regex.Match(html, Table.Lookup(18822), RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        if (locationMatch.Success)
                        {
                            province = locationMatch.Groups[1].Value;
                            city = Regex.Match(locationMatch.Groups[2].Value, Table.Lookup(18896), RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value;
                        }
                        string extraText = "";
                        Application.DoEvents();
                        step = 3000;
                        string hasInvoice = Table.Lookup(18920);
                        string hasWarranty = Table.Lookup(18926);
                        Application.DoEvents();
                        description = description.Replace(Table.Lookup(18932), "").Replace(Table.Lookup(18938), "");
                        // Values alternate with Table.Lookup separators, starting with the empty
                        // csvLine and ending with csvTail; string.Concat treats any null element
                        // as empty.
                        string[] parts = new string[]
                        {
                            csvLine,
                            Table.Lookup(18944),
                            title.Replace(Table.Lookup(18950), Table.Lookup(18956)),
                            Table.Lookup(18964),
                            categoryId,
                            Table.Lookup(18972),
                            itemStatus,
                            Table.Lookup(18984),
                            province,
                            Table.Lookup(18992),
                            city,
                            Table.Lookup(19002),
                            itemType,
                            Table.Lookup(19012),
                            FormatValue(price),
                            Table.Lookup(19020),
                            FormatValue(increment),
                            Table.Lookup(19026),
                            amount,
                            Table.Lookup(19032),
                            validDays,
                            Table.Lookup(19042),
                            FormatValue(postFee),
                            Table.Lookup(19048),
                            FormatValue(emsFee),
                            Table.Lookup(19054),
                            FormatValue(expressFee),
                            Table.Lookup(19060),
                            hasInvoice,
                            Table.Lookup(19066),
                            hasWarranty,
                            Table.Lookup(19072),
                            soldFlag,
                            Table.Lookup(19090),
                            description,
                            Table.Lookup(19148),
                            picture,
                            Table.Lookup(19156),
                            cateProps,
                            Table.Lookup(19164),
                            null,
                            Table.Lookup(19172),
                            inputValues,
                            Table.Lookup(19178),
                            autoFill,
                            Table.Lookup(19184),
                            localCid,
                            Table.Lookup(19190),
                            modifiedTime,
                            Table.Lookup(19198),
                            syncStatus,
                            Table.Lookup(19206),
                            outerId,
                            Table.Lookup(19212),
                            navigationType,
                            Table.Lookup(19218),
                            pictureHash,
                            pictures,
                            extraText,
                            Table.Lookup(19226),
                            wirelessDesc,
                            Table.Lookup(19236),
                            features,
                            Table.Lookup(19246),
                            skuProps,
                            Table.Lookup(19256),
                            propAlias.Replace(Table.Lookup(19266), Table.Lookup(19272)),
                            Table.Lookup(19280),
                            foodParams,
                            Table.Lookup(19290),
                            itemSize.Replace(Table.Lookup(19300), Table.Lookup(19306)),
                            Table.Lookup(19314),
                            barcode.Replace(Table.Lookup(19328), Table.Lookup(19334)),
                            Table.Lookup(19342),
                            csvTail
                        };
                        // inputPids is written into whichever slot extraFieldIndex names,
                        // replacing what the array held there.
                        parts[extraFieldIndex] = inputPids;
                        csvLine = string.Concat(parts);
                        streamWriter.WriteLine(csvLine);
                        // itemId is set only when checkBox4 was checked, so ids are inserted only
                        // when the duplicate check is on; any insert error is ignored and the line
                        // stays written.
                        if (itemId.Length > 0)
                        {
                            try
                            {
                                DataBase saveBase = new DataBase(Table.Lookup(19350));
                                OleDbCommand insertCmd = new OleDbCommand(Table.Lookup(19374) + itemId.Replace("'", "''") + Table.Lookup(19440));
                                saveBase.ExecuteCmdNonQuery(insertCmd);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        itemIndex++;
                        Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        // The log line gives title, URL, exception message and the last step
                        // value, which shows how far parsing got.
                        fPutLineForMsg(Table.Lookup(19448) + title + Table.Lookup(19462) + itemUrl + Table.Lookup(19470) + ex.Message + Table.Lookup(19482) + step.ToString(), 1);
                        // For errors whose message contains either marker, the row is retried.
                        // selectedCount is 1 here and serves as the run's one retry.
                        if (ex.Message.IndexOf(Table.Lookup(19498)) > 0 || ex.Message.ToLower().IndexOf(Table.Lookup(19506)) > 0)
                        {
                            fPutLineForMsg(Table.Lookup(19524), 1);
                            // Post-decrement: the first retry sees 1, moves row back so the loop's
                            // row++ returns to the same row, and leaves 0; later matches see 0 and
                            // do not retry. A retried row sleeps again and counts again toward
                            // processed.
                            if (selectedCount-- > 0)
                            {
                                row--;
                            }
                        }
                        // Stopping during a failed item closes the writer here; the next pass of
                        // the loop or the end of the loop then ends the run.
                        if (stopRequested)
                        {
                            fPutLineForMsg(Table.Lookup(19554), 1);
                            streamWriter.Close();
                        }
                    }
                }
                // Reached when the loop finishes without a stop; the reported count is itemIndex -
                // 1, so three written lines give 4 - 1 = 3.
                streamWriter.Close();
                itemIndex--;
                fPutLineForMsg(itemIndex + Table.Lookup(19646), 1);
            }
        }
	}
}

/*
 * Fetches remote images into local files and transforms HTML text for a copy action on the form.
 * DownloadImage first decodes the HTTP response into a Bitmap and saves it again. If that fails,
 * it hands the URL to a background DownloadUrl thread through the shared downloadSource,
 * downloadTarget and downloadStatus fields and polls until the status changes, fetching oversized
 * results again to re-encode them. A stage variable and three retry counters decide which route
 * runs on each pass. LookupByPrefix, RemoveTagBlocks and RewriteTagAttributes are independent
 * string passes, and the click handler runs CopyItems only after IsRegistered succeeds.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Web;
using System.Drawing.Drawing2D;
using Soft_Skin;
using Microsoft.Win32;
using System.Net.Sockets;

namespace CopyPP
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Returns savePath when an image file is produced or already exists, and "" when the
        /// routes give up. The returned path can differ from the argument, because several retry
        /// paths rewrite savePath with a table substring replacement before trying again.
        /// </summary>
        private string DownloadImage(string url, string savePath, string referer)
        {
            // attempts bounds the inner loop, which runs while it is 0 or more, so three
            // decrements end it. failRetries is shared by a worker status of 3 and by any caught
            // exception: the first failure takes it to 0 and retries, and the second takes it to
            // -1 and gives up. resizeRetries allows one oversize re-encode per call.
            int resizeRetries = 1;
            int failRetries = 1;
            int attempts = 2;
            // An existing file is returned as is, with no request and no size check, even if it is
            // empty.
            if (File.Exists(savePath))
            {
                return savePath;
            }
            // The stage values are -1 before any request, 0 to ask for the worker route, 1 after
            // the worker ran, 2 after its file was checked, 3 for a direct request that screens
            // the content type, and 4 while a direct response is decoded.
            int stage = -1;
            string result;
            // The outer loop lets the catch below re-enter the inner loop with stage as it was
            // left instead of leaving the method.
            while (true)
            {
                try
                {
                    while (attempts >= 0)
                    {
                        if (stage == 0)
                        {
                            stage = 1;
                            // These fields are the hand-off to DownloadUrl and must be set before
                            // Start. downloadStatus is reset to 0 so the poll waits for this
                            // download rather than seeing an earlier result.
                            downloadSource = url;
                            downloadTarget = savePath;
                            downloadStatus = 0;
                            Thread worker = new Thread(DownloadUrl);
                            worker.Start();
                            // The poll runs on the calling thread. DoEvents keeps the form
                            // responsive and the 10 ms sleep limits the busy wait. Any nonzero
                            // status ends the wait, so it lasts until the worker writes one.
                            while (downloadStatus == 0)
                            {
                                Application.DoEvents();
                                Thread.Sleep(10);
                            }
                            // Status 3 counts as a failed download and spends one failRetries and
                            // one attempt. With stage at 1, the next pass becomes stage 3 and
                            // takes the direct route with the content-type screen.
                            if (downloadStatus == 3)
                            {
                                failRetries = failRetries - 1;
                                Thread.Sleep(500);
                                if (failRetries < 0)
                                {
                                    return "";
                                }
                                savePath = savePath.Replace(HiddenStrings.Table.Lookup(15360), HiddenStrings.Table.Lookup(15372));
                                attempts--;
                                continue;
                            }
                            stage = 2;
                            // FileInfo.Length throws if no file exists at savePath, and the outer
                            // catch then treats that as a failure.
                            FileInfo fileInfo = new FileInfo(savePath);
                            // Integer division truncates, so any file smaller than one KiloBytes
                            // unit gives 0 and is rejected as empty.
                            long sizeKb = fileInfo.Length / KiloBytes;
                            if (sizeKb == 0)
                            {
                                return "";
                            }
                            // A file over 512 units is deleted, fetched again and re-encoded.
                            if (sizeKb > 512 && resizeRetries > 0)
                            {
                                resizeRetries = resizeRetries - 1;
                                try
                                {
                                    // Errors from Delete are ignored, and the Save below writes to
                                    // the same path either way.
                                    File.Delete(savePath);
                                }
                                catch (Exception)
                                {
                                }
                                HttpWebRequest resizeRequest = (HttpWebRequest)WebRequest.Create(url);
                                resizeRequest.Timeout = 30000;
                                resizeRequest.Referer = referer;
                                HttpWebResponse resizeResponse = (HttpWebResponse)resizeRequest.GetResponse();
                                // On a content-type match the response is dropped and savePath is
                                // rewritten, and the deleted file is not restored. The continue
                                // leaves stage at 2, so the next pass becomes stage 3 and
                                // downloads directly.
                                if (resizeResponse.ContentType.ToString().ToLower().IndexOf(HiddenStrings.Table.Lookup(15384)) >= 0)
                                {
                                    resizeResponse.Close();
                                    savePath = savePath.Replace(HiddenStrings.Table.Lookup(15394), HiddenStrings.Table.Lookup(15406));
                                    continue;
                                }
                                // The re-encode redraws the image onto its own surface, paints
                                // short black strokes at the centre and at the top-left corner,
                                // and saves over savePath. For an 800×600 image the centre stroke
                                // runs from (400,300) to (400,301).
                                System.Drawing.Image resizeImage = new Bitmap(resizeResponse.GetResponseStream());
                                try
                                {
                                    // Graphics.FromImage throws for indexed pixel formats. The
                                    // catch then spends an attempt, and the next pass, as stage 3,
                                    // downloads directly.
                                    Graphics resizeGraphics = Graphics.FromImage(resizeImage);
                                    resizeGraphics.InterpolationMode = InterpolationMode.Low;
                                    resizeGraphics.SmoothingMode = SmoothingMode.HighSpeed;
                                    resizeGraphics.DrawImage(resizeImage, 0, 0);
                                    resizeGraphics.DrawLine(Pens.Black, new Point(resizeImage.Width / 2, resizeImage.Height / 2), new Point(resizeImage.Width / 2, resizeImage.Height / 2 + 1));
                                    resizeGraphics.DrawLine(Pens.Black, new Point(0, 0), new Point(0, 1));
                                    resizeImage.Save(savePath);
                                    resizeGraphics.Dispose();
                                    resizeImage.Dispose();
                                    resizeResponse.Close();
                                    attempts = attempts - 1;
                                }
                                catch (Exception)
                                {
                                    attempts = attempts - 1;
                                    continue;
                                }
                            }
                            return savePath;
                        }
                        // The first pass turns -1 into 0, so a failed decode falls back to the
                        // worker route. Any other value becomes 3.
                        if (stage == -1)
                        {
                            stage = 0;
                        }
                        else
                        {
                            stage = 3;
                        }
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                        request.Timeout = 30000;
                        request.Referer = referer;
                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        // The screen applies only at stage 3. On the first direct request stage is
                        // 0, so the response is decoded whatever its type. A match at stage 3
                        // closes the response and rewrites savePath without spending an attempt.
                        if (stage != 3 || response.ContentType.ToString().ToLower().IndexOf(HiddenStrings.Table.Lookup(15418)) < 0)
                        {
                            stage = 4;
                            try
                            {
                                // Decoding the stream as a Bitmap throws on non-image data. The
                                // catch below then closes the response, falls back to the worker
                                // path (stage 0) and spends an attempt.
                                System.Drawing.Image image = new Bitmap(response.GetResponseStream());
                                // This is the same re-encode as the oversize branch. Success
                                // returns savePath with no size check on the saved file.
                                Graphics graphics = Graphics.FromImage(image);
                                graphics.InterpolationMode = InterpolationMode.Low;
                                graphics.SmoothingMode = SmoothingMode.HighSpeed;
                                graphics.DrawImage(image, 0, 0);
                                graphics.DrawLine(Pens.Black, new Point(image.Width / 2, image.Height / 2), new Point(image.Width / 2, image.Height / 2 + 1));
                                graphics.DrawLine(Pens.Black, new Point(0, 0), new Point(0, 1));
                                image.Save(savePath);
                                graphics.Dispose();
                                image.Dispose();
                                response.Close();
                            }
                            catch (Exception)
                            {
                                response.Close();
                                stage = 0;
                                attempts = attempts - 1;
                                continue;
                            }
                            return savePath;
                        }
                        response.Close();
                        savePath = savePath.Replace(HiddenStrings.Table.Lookup(15428), HiddenStrings.Table.Lookup(15440));
                    }
                    // This is reached when attempts drops below 0 in the inner loop, and the break
                    // below then returns the empty string.
                    result = "";
                }
                catch (Exception)
                {
                    // A request that exceeds its 30000 ms timeout or a missing worker file lands
                    // here. The handler waits three seconds in total, spends one failRetries and
                    // one attempt, and picks the next route from stage as it was left. A
                    // GetResponse failure on the first pass leaves stage at 0, so the retry uses
                    // the worker.
                    Thread.Sleep(1000);
                    Thread.Sleep(1000);
                    failRetries = failRetries - 1;
                    Thread.Sleep(1000);
                    // If the decrement below leaves attempts under 0, the inner loop is skipped on
                    // re-entry and "" is returned.
                    if (failRetries >= 0)
                    {
                        savePath = savePath.Replace(HiddenStrings.Table.Lookup(15452), HiddenStrings.Table.Lookup(15464));
                        attempts--;
                        continue;
                    }
                    result = "";
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Tests the prefix of value against table entries in the order written and returns the
        /// entry paired with the first match, or "" when none matches. Where one prefix begins
        /// another, the earlier test wins. A null value throws, since nothing guards it, and
        /// StartsWith(string) compares using the current culture.
        /// </summary>
        private string LookupByPrefix(string value)
        {
            if (value.StartsWith(HiddenStrings.Table.Lookup(15476)))
            {
                return HiddenStrings.Table.Lookup(15484);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15492)))
            {
                return HiddenStrings.Table.Lookup(15500);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15508)))
            {
                return HiddenStrings.Table.Lookup(15516);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15524)))
            {
                return HiddenStrings.Table.Lookup(15532);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15540)))
            {
                return HiddenStrings.Table.Lookup(15548);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15556)))
            {
                return HiddenStrings.Table.Lookup(15564);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15572)))
            {
                return HiddenStrings.Table.Lookup(15580);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15588)))
            {
                return HiddenStrings.Table.Lookup(15596);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15604)))
            {
                return HiddenStrings.Table.Lookup(15612);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15620)))
            {
                return HiddenStrings.Table.Lookup(15628);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15636)))
            {
                return HiddenStrings.Table.Lookup(15644);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15652)))
            {
                return HiddenStrings.Table.Lookup(15660);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15668)))
            {
                return HiddenStrings.Table.Lookup(15676);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15684)))
            {
                return HiddenStrings.Table.Lookup(15694);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15704)))
            {
                return HiddenStrings.Table.Lookup(15712);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15720)))
            {
                return HiddenStrings.Table.Lookup(15728);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15736)))
            {
                return HiddenStrings.Table.Lookup(15744);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15752)))
            {
                return HiddenStrings.Table.Lookup(15760);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15768)))
            {
                return HiddenStrings.Table.Lookup(15776);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15784)))
            {
                return HiddenStrings.Table.Lookup(15792);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15800)))
            {
                return HiddenStrings.Table.Lookup(15808);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15816)))
            {
                return HiddenStrings.Table.Lookup(15824);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15832)))
            {
                return HiddenStrings.Table.Lookup(15840);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15848)))
            {
                return HiddenStrings.Table.Lookup(15858);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15868)))
            {
                return HiddenStrings.Table.Lookup(15876);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15884)))
            {
                return HiddenStrings.Table.Lookup(15892);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15900)))
            {
                return HiddenStrings.Table.Lookup(15908);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15916)))
            {
                return HiddenStrings.Table.Lookup(15924);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15932)))
            {
                return HiddenStrings.Table.Lookup(15940);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15948)))
            {
                return HiddenStrings.Table.Lookup(15956);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15964)))
            {
                return HiddenStrings.Table.Lookup(15972);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15980)))
            {
                return HiddenStrings.Table.Lookup(15988);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(15996)))
            {
                return HiddenStrings.Table.Lookup(16004);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(16012)))
            {
                return HiddenStrings.Table.Lookup(16020);
            }
            if (value.StartsWith(HiddenStrings.Table.Lookup(16028)))
            {
                return HiddenStrings.Table.Lookup(16036);
            }
            return "";
        }

        /// <summary>
        /// Removes each span running from a start marker to four characters past the next end
        /// marker and keeps the text between spans. Each pass appends the text before the match to
        /// result and then searches the shortened remainder. The loop's repeat search uses a
        /// different table entry from the first search.
        /// </summary>
        private string RemoveTagBlocks(string html)
        {
            try
            {
                string result = "";
                for (int index = html.IndexOf(HiddenStrings.Table.Lookup(16044)); index >= 0; index = html.IndexOf(HiddenStrings.Table.Lookup(16066)))
                {
                    result += html.Substring(0, index);
                    html = html.Substring(index);
                    // If no end marker follows, IndexOf gives -1 and the cut lands at index 3, so
                    // only three characters are dropped and scanning goes on. A remainder shorter
                    // than three characters makes Substring throw.
                    html = html.Substring(html.IndexOf(HiddenStrings.Table.Lookup(16054)) + 4);
                }
                result += html;
                return result;
            }
            catch (Exception)
            {
                // On an exception this returns only the remaining part of html, without the text
                // already gathered in result. A null html returns null.
                return html;
            }
        }

        /// <summary>
        /// For each match the first five characters are kept, the sixth is dropped, and the tag
        /// body up to a resume marker is replaced by a fixed table string. For example, a match at
        /// index 10 copies characters 0–14 to result and resumes html at character 16.
        /// </summary>
        private string RewriteTagAttributes(string html)
        {
            string result = "";
            try
            {
                for (int index = html.IndexOf(HiddenStrings.Table.Lookup(16076)); index >= 0; index = html.IndexOf(HiddenStrings.Table.Lookup(16120)))
                {
                    result += html.Substring(0, index + 5);
                    html = html.Substring(index + 6);
                    // This takes the tag's content up to the next closing marker. If there is
                    // none, Substring throws, and the catch returns the rewritten part followed
                    // by the rest.
                    string tagContent = html.Substring(0, html.IndexOf(HiddenStrings.Table.Lookup(16090)));
                    // The resume marker depends on whether the tag content contains this entry.
                    // The chosen marker stays at the start of html. If it is absent, IndexOf
                    // returns -1 and Substring throws.
                    if (tagContent.IndexOf(HiddenStrings.Table.Lookup(16096)) >= 0)
                    {
                        html = html.Substring(html.IndexOf(HiddenStrings.Table.Lookup(16102)));
                    }
                    else
                    {
                        html = html.Substring(html.IndexOf(HiddenStrings.Table.Lookup(16108)));
                    }
                    // The replacement text sits between the kept prefix and the resumed remainder.
                    result += HiddenStrings.Table.Lookup(16114);
                }
                result += html;
                return result;
            }
            catch (Exception)
            {
                // This catch keeps the rewritten prefix and appends the unprocessed rest, unlike
                // the one in RemoveTagBlocks.
                return result + html;
            }
        }

        /// <summary>
        /// Copying starts only if IsRegistered passes. Otherwise a message is shown and
        /// nothing else happens.
        /// </summary>
        private void ActionButton_Click(object sender, EventArgs e)
        {
            if (IsRegistered())
            {
                CopyItems();
                return;
            }
            MessageBox.Show(HiddenStrings.Table.Lookup(16134));
        }
    }
}

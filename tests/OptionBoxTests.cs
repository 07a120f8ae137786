/*
 * Checks that each of checkBox3 to checkBox13 creates or removes its own marker file in the
 * startup folder as it is checked and unchecked, with one box working the opposite way round.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CopyPP.Tests
{
    public class OptionBoxTests
    {
        [Fact]
        public void EachOptionBoxKeepsItsMarkerFile()
        {
            string[] markers = { "USE_COPY.NET", "USE_COPY.NET2", "TAOBAO.txt", "TAOBAORELATE.txt", "CJM.txt", "TMALLSHOP.txt",
                "REALMATCH.txt", "SearchRecommend.txt", "CaijiToImg.txt", "USE_COPY_SHOPDESCBGCOLOR.txt", "USE_PromotIcon.txt" };
            // The test touches no database or registration flag, so Form1 is built directly rather
            // than through NewForm.
            using (Form1 form = new Form1())
            {
                for (int i = 0; i < markers.Length; i++)
                {
                    // Marker i belongs to checkBox i+3, so the eleven markers cover checkBox3
                    // through checkBox13.
                    CheckBox box = Harness.Get<CheckBox>(form, "checkBox" + (i + 3));
                    string file = Path.Combine(Application.StartupPath, markers[i]);
                    // For USE_PromotIcon.txt, checking the box removes the file and unchecking it
                    // creates the file.
                    bool reversed = markers[i] == "USE_PromotIcon.txt";
                    box.Checked = true;
                    Assert.True(File.Exists(file) != reversed, markers[i] + " after checking");
                    box.Checked = false;
                    Assert.True(File.Exists(file) == reversed, markers[i] + " after unchecking");
                }
            }
        }
    }
}

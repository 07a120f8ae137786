/*
 * Drives Form1's database handlers against the fresh, empty database that NewForm gives every
 * test. Each test seeds tables with Sql, calls a private method or click handler by reflection
 * through Call or Click, then reads the outcome back through Rows, the tree view flattened by
 * Paths, the grid, or the log text box. DataBase is also called directly, to check that a failing
 * batch leaves no rows and that one instance still works after a failed query.
 */
extern alias copypp;
using System;
using System.Data;
using System.Windows.Forms;
using Xunit;
using OleDbCommand = copypp::System.Data.OleDb.OleDbCommand;
using static CopyPP.Tests.Harness;

namespace CopyPP.Tests
{
    public class DatabaseJobTests
    {
        /// <summary>
        /// Flattens a tree into one string so that a whole hierarchy fits in one assertion: each
        /// node writes its text, then its children in parentheses if it has any, then a semicolon.
        /// A node B with children b1 and b2, where b2 holds s1, gives "B(b1;b2(s1;););".
        /// </summary>
        static string Paths(TreeNodeCollection nodes)
        {
            string text = "";
            foreach (TreeNode node in nodes)
            {
                text += node.Text + (node.Nodes.Count > 0 ? "(" + Paths(node.Nodes) + ")" : "") + ";";
            }
            return text;
        }

        [Fact]
        public void RefreshTreeBuildsThreeLevelsByTopThenCode()
        {
            using (Form1 form = NewForm())
            {
                // Types A and C have fTop 0 and B has 5, so the expected order B, A, C shows that
                // higher fTop comes first and that ties are ordered by fCode.
                Sql("insert into comType(fCode,fName,fTop) values(?,?,?),(?,?,?),(?,?,?)", "A", "a", 0, "C", "c", 0, "B", "b", 5);
                // Under B, b3 has fTop 3 and comes first; codes "1" and "2" then break the tie
                // between b2 and b1. Big category a1 goes under A.
                Sql("insert into comBigCate(fBigCateId,fName,fType,fCode,fTop) values(?,?,?,?,?),(?,?,?,?,?),(?,?,?,?,?),(?,?,?,?,?)", "b1", "x", "B", "2", 0, "b2", "y", "B", "1", 0, "b3", "z", "B", "9", 3, "a1", "w", "A", "1", 0);
                // s3 names big category b2 but type A, and it appears nowhere in the expected
                // string, so a small category must match on both its type and its big category. s2
                // comes before s1 by code.
                Sql("insert into comSmallCate(fName,fType,fBigCateId,fCode,fTop) values(?,?,?,?,?),(?,?,?,?,?),(?,?,?,?,?)", "s1", "B", "b2", "2", 0, "s2", "B", "b2", "1", 0, "s3", "A", "b2", "1", 0);
                Call(form, "fRefreshTree");
                // C has no big categories, so it prints as "C;" with no parentheses.
                Assert.Equal("B(b3;b2(s2;s1;);b1;);A(a1;);C;", Paths(Get<TreeView>(form, "treeView1").Nodes));
            }
        }

        [Fact]
        public void ClearRecordsEmptiesTablesTreeAndGrid()
        {
            using (Form1 form = NewForm())
            {
                Sql("insert into comType(fCode) values(?)", "A");
                Sql("insert into comBigCate(fBigCateId,fType) values(?,?)", "b", "A");
                Sql("insert into comSmallCate(fName,fType,fBigCateId) values(?,?,?)", "s", "A", "b");
                Sql("insert into comDesc(fType,fName) values(?,?)", "A", "d");
                Call(form, "fRefreshTree");
                // A non-null source is set here so that the null check below proves the handler
                // cleared the grid.
                Get<DataGrid>(form, "dataGrid1").DataSource = new DataTable();
                Click(form, "btnClearRec_Click");
                foreach (string table in new[] { "comType", "comBigCate", "comSmallCate", "comDesc" })
                {
                    Assert.Empty(Rows("select * from " + table));
                }
                Assert.Equal(0, Get<TreeView>(form, "treeView1").Nodes.Count);
                Assert.Null(Get<DataGrid>(form, "dataGrid1").DataSource);
                // The log must report both the description-table clearing and the physical
                // optimization step.
                Assert.Contains("清除商品介绍记录成功 comDesc", Log(form));
                Assert.Contains("系统物理优化成功", Log(form));
            }
        }

        [Fact]
        public void ReplaceDoubleMarksCatalogProductsAndCopiesProdCat()
        {
            using (Form1 form = NewForm())
            {
                Sql("insert into pcatalog(UpId) values(?)", "C1");
                Sql("insert into product(PName,UpId) values(?,?),(?,?)", "p1", "C1", "p2", "C2");
                Sql("insert into ProdCat values(?,?,?,?),(?,?,?,?)", "u1", "url1", "x1", "d1", "u2", "url2", "x2", "d2");
                Sql("insert into ProdCatCopy values(?,?,?,?)", "old", "old", "old", "old");
                Click(form, "replaceDoubleMenu1_Click");
                // Only p1, whose UpId matches a pcatalog row, gets the LCXX prefix. p2 points at a
                // catalog that has no row and stays unchanged.
                Assert.Equal(new[] { "p1|LCXXC1", "p2|C2" }, Rows("select PName,UpId from product order by PName"));
                // ProdCatCopy ends up equal to ProdCat, so its earlier "old" row is removed, not
                // kept beside the copied rows.
                Assert.Equal(Rows("select * from ProdCat order by upId"), Rows("select * from ProdCatCopy order by upId"));
            }
        }

        [Fact]
        public void CatalogDescriptionsComeFromTheMatchingProdCatRow()
        {
            using (Form1 form = NewForm())
            {
                Sql("insert into pcatalog(UpId,upUrl,up2Id,UpDesc) values(?,?,?,?),(?,?,?,?)", "u1", "url1", "x1", "old1", "u2", "url2", "x2", "old2");
                // u1 matches its ProdCat row on UpId, url and up2Id, while u2 differs in the third
                // column.
                Sql("insert into ProdCat values(?,?,?,?),(?,?,?,?)", "u1", "url1", "x1", "new1", "u2", "url2", "other", "new2");
                Click(form, "replaceDoubleMenu2_Click");
                // The unmatched u2 does not keep old2; its description comes out empty.
                Assert.Equal(new[] { "u1|new1", "u2|" }, Rows("select UpId,UpDesc from pcatalog order by UpId"));
            }
        }

        [Fact]
        public void CategoryTreeMovesProductsUnderTheSelectedTopKey()
        {
            using (Form1 form = NewForm())
            {
                // With no node selected, the handler only logs a hint to pick one.
                Click(form, "生成产品分类树ToolStripMenuItem_Click");
                Assert.Contains("请选择某个节点", Log(form));

                Sql("insert into comType(fCode) values(?)", "K");
                Sql("insert into comBigCate(fBigCateId,fType) values(?,?)", "k1", "K");
                // c2, c3 and c4 carry K in up2Id, up3Id and up4Id respectively, while c5 points at
                // Z, so any of the three columns links a catalog to K.
                Sql("insert into pcatalog(UpId,up2Id,up3Id,up4Id) values(?,?,?,?),(?,?,?,?),(?,?,?,?),(?,?,?,?)", "c2", "K", "", "", "c3", "", "K", "", "c4", "", "", "K", "c5", "Z", "", "");
                // p6 sits in c2 like p2 but has xxx1 0, which tests whether the flag limits which
                // products move.
                Sql("insert into product(PName,UpId,xxx1) values(?,?,?),(?,?,?),(?,?,?),(?,?,?),(?,?,?)", "p2", "c2", 1, "p3", "c3", 1, "p4", "c4", 1, "p5", "c5", 1, "p6", "c2", 0);
                TreeView tree = Get<TreeView>(form, "treeView1");
                Call(form, "fRefreshTree");
                // The selected node is big category k1, under type K.
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                // Type L is added after the refresh, so the tree can show it only if the handler
                // rebuilds the tree itself.
                Sql("insert into comType(fCode) values(?)", "L");
                Click(form, "生成产品分类树ToolStripMenuItem_Click");
                // p2, p3 and p4 move to UpId K, the top-level code rather than k1, and their xxx1
                // drops to 0. p5 stays because its catalog points at Z, and p6 stays with its flag
                // at 0.
                Assert.Equal(new[] { "p2|K|0", "p3|K|0", "p4|K|0", "p5|c5|1", "p6|c2|0" }, Rows("select PName,UpId,xxx1 from product order by PName"));
                // Two top nodes, K and L, show that the handler rebuilt the tree after moving the
                // products.
                Assert.Equal(2, tree.Nodes.Count);
            }
        }

        [Fact]
        public void FailedStatementsRollBackTheirBatchAndLeaveTheConnectionUsable()
        {
            using (NewForm())
            {
                OleDbCommand first = new OleDbCommand("insert into fbok(productid) values(?)");
                first.Parameters.AddWithValue("?", "1");
                // The first command is valid and the second names a table that does not exist; the
                // thrown message must name that table.
                Exception error = Assert.ThrowsAny<Exception>(() => new DataBase().ExecuteCmds(new[] { first, new OleDbCommand("insert into missing values(1)") }));
                Assert.Contains("missing", error.Message);
                // Assert.Throws accepts no subclasses, so ExecuteOleDbs must throw exactly
                // Exception.
                Assert.Throws<Exception>(() => new DataBase().ExecuteOleDbs(new[] { "insert into fbok default values", "delete from missing" }));
                // fbok is empty, so the valid insert in each batch was undone along with its
                // failing statement.
                Assert.Empty(Rows("select * from fbok"));
                DataBase db = new DataBase();
                // The same DataBase instance runs a failing query and then a working one, so a
                // failure must not leave it unusable.
                Assert.ThrowsAny<Exception>(() => db.ExecuteCmd4DataSet(new OleDbCommand("select * from missing"), "t"));
                Assert.Empty(db.ExecuteCmd4DataSet(new OleDbCommand("select * from fbok"), "t").Tables[0].Rows);
            }
        }

        [Fact]
        public void ClearDataStopsAtItsMalformedSql()
        {
            using (Form1 form = NewForm())
            {
                Sql("insert into t_copy(content,未发布) values(?,?)", "c", 0);
                Assert.ThrowsAny<Exception>(() => Click(form, "ClearData_Click"));
                Assert.Contains("正在采集中写入数据库", Log(form));
                // The log line shows the handler got as far as writing during collection before it
                // threw, and the single t_copy row survives.
                Assert.Single(Rows("select * from t_copy"));
            }
        }
    }
}

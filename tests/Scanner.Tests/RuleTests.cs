/*
 * Checks page records and page naming directly through biz_db and file_manager, with no scan and
 * no web page. The database test writes rows with add, then checks lookups by SN, counts of fronts
 * and of uploaded and failed sheets, the not-uploaded lists, and a batch delete. The naming test
 * checks how file_manager numbers sides and SNs in duplex and simplex, and where it places files.
 * Fresh batch numbers and a Ticks-based SN keep rows from other tests out of every count.
 */
using QUANONEX.Scanner.Biz;
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Database;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace QUANONEX.Scanner.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the page records in the database and the naming of pages.
    /// </summary>
    [Collection("program")]
    public class RuleTests
    {
        private ProgramFixture program;

        public RuleTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// Flag 0 leaves the row as created. Any other flag is written with server URL "u" in a
        /// second call. The tests treat 1 as uploaded and -1 as failed.
        /// </summary>
        private static tb_file_info add(string batch, long sn, int side, int flag, string subject = "S1")
        {
            tb_file_info row = new biz_db().Add(new file_info { SN = sn, current_side = side, batchNumber = batch, subjectCode = subject, paperSchema = 2, file_name = "x.jpeg" });
            if (flag != 0)
            {
                new biz_db().update_upload_flag_by_id(row.fi_id, flag, "u");
            }
            return row;
        }

        [Fact]
        public void database_finds_sheets_by_sn_counts_fronts_and_lists_what_is_not_uploaded()
        {
            string batch = ProgramFixture.new_batch();
            string other = ProgramFixture.new_batch();
            // SNs sn to sn+4 are taken from the clock, so they do not meet rows from earlier runs.
            long sn = DateTime.Now.Ticks;
            tb_file_info front = add(batch, sn, 1, 1);
            tb_file_info back = add(batch, sn, 2, 1);
            tb_file_info failed = add(batch, sn + 1, 1, -1);
            tb_file_info never = add(batch, sn + 2, 1, 0);
            add(batch, sn + 2, 2, 0);
            add(other, sn + 3, 1, -1);
            add(batch, sn + 4, 1, -1, "S2");

            // Only front and back share sn, so this gives sides 1 and 2.
            Assert.Equal(new[] { 1, 2 }, new biz_db().get_by_sn(sn).Select(x => x.fi_side.Value).OrderBy(x => x));
            // The batch has five S1 rows, three of them fronts (one per SN), so the count is 3.
            // The S2 row and the other batch are left out.
            Assert.Equal(3, new biz_db().get_count_by_batchNumber(batch, "S1"));
            qty_of_upload qty = new biz_db().get_upload_count_by_batchNumber(batch, "S1");
            // Counted over fronts: front with flag 1 is the one success. failed (-1) and never (0)
            // make 2 fails, so a side never sent counts as failed.
            Assert.Equal(1, qty.qty_success);
            Assert.Equal(2, qty.qty_fail);
            // Rows not flagged 1 in this batch and subject are failed, never and never's back: 3.
            Assert.Equal(3, new biz_db().get_not_upload_list(batch, "S1").Count);
            // The 3 from batch plus the one row of other make 4. The S2 row still stays out.
            Assert.Equal(4, new biz_db().get_not_upload_list2(new[] { batch, other }, "S1").Count);
            // The id list has spaces, an "x" and ids flagged 1. Only failed and never count, so 2.
            // A null list gives 0.
            Assert.Equal(2, new biz_db().get_not_upload_status(" " + front.fi_id + ", " + failed.fi_id + "," + never.fi_id + ",x," + back.fi_id));
            Assert.Equal(0, new biz_db().get_not_upload_status(null));

            new biz_db().update_upload_flag_by_SN(sn, -1);
            // Setting the flag by SN leaves the server URL as add wrote it.
            Assert.All(new biz_db().get_by_sn(sn), x => Assert.Equal("u", x.fi_server_url));

            // Only rows matching both subject and batch go. The other batch and the S2 row each
            // keep their one row.
            new biz_db().deleteBatch("S1", batch);
            Assert.Empty(new biz_db().get_by_subjectCode_batchNumber("S1", batch));
            Assert.Single(new biz_db().get_by_subjectCode_batchNumber("S1", other));
            Assert.Single(new biz_db().get_by_subjectCode_batchNumber("S2", batch));
        }

        [Fact]
        public void duplex_pages_pair_front_and_back_under_one_sn_in_the_batch_folder()
        {
            string batch = ProgramFixture.new_batch();
            // paperSchema 2 pairs sides: side goes 1, 2, 1, 2, and the SN changes every second
            // call. File names count on across the batch whatever the side.
            file_manager.Init(new cmd_startScan2 { batchNumber = batch, subjectCode = "S1", paperSchema = 2 });
            file_info[] pages = Enumerable.Range(0, 4).Select(x => file_manager.get_file_info2()).ToArray();

            Assert.Equal(new[] { 1, 2, 1, 2 }, pages.Select(x => x.current_side));
            Assert.Equal(pages[0].SN, pages[1].SN);
            Assert.Equal(pages[2].SN, pages[3].SN);
            Assert.NotEqual(pages[0].SN, pages[2].SN);
            Assert.Equal(new[] { "000001.bmp", "000002.bmp", "000003.bmp", "000004.bmp" }, pages.Select(x => x.file_name));
            // Pages go under data_dir/yyyyMMdd/subject/batch/ready. Init also creates complete
            // beside ready.
            Assert.Equal(Path.Combine(program.data_dir, DateTime.Now.ToString("yyyyMMdd"), "S1", batch, "ready", "000001.bmp"), pages[0].file_full_name);
            Assert.True(Directory.Exists(Path.Combine(program.data_dir, DateTime.Now.ToString("yyyyMMdd"), "S1", batch, "complete")));

            // Initialising again with paperSchema 1 on the same batch makes every page side 1 with
            // an SN of its own.
            file_manager.Init(new cmd_startScan2 { batchNumber = batch, subjectCode = "S1", paperSchema = 1 });
            file_info[] simplex = Enumerable.Range(0, 2).Select(x => file_manager.get_file_info2()).ToArray();
            Assert.Equal(new[] { 1, 1 }, simplex.Select(x => x.current_side));
            Assert.NotEqual(simplex[0].SN, simplex[1].SN);
        }
    }
}

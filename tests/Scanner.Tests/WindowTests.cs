/*
 * Drives the running main window from UI tests. Each test finds a control by the start of its
 * text, clicks buttons on the window's thread through Invoke, then waits for files, scan state or
 * label text to settle before asserting. The shared fixture supplies the window, the data folder
 * and the explorer log, and its feeder is emptied before each test.
 */
using QUANONEX.Scanner.Biz;
using QUANONEX.Scanner.Properties;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QUANONEX.Scanner.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the fixture and never run in parallel with each other.
    /// </summary>
    [Collection("program")]
    public class WindowTests
    {
        private ProgramFixture program;

        public WindowTests(ProgramFixture program)
        {
            this.program = program;
            program.empty_feeder();
        }

        private Control control(string text_start)
        {
            // Matching by prefix finds labels whose trailing numbers change; First throws if
            // nothing matches.
            return program.main.Controls.Cast<Control>().First(x => x.Text.StartsWith(text_start));
        }

        private void click(string text)
        {
            Button button = (Button)control(text);
            // Invoke runs the click on the UI thread and blocks until the handler returns.
            program.main.Invoke(new Action(() => button.PerformClick()));
        }

        [Fact]
        public void test_buttons_save_one_or_two_sides_show_the_folder_and_tell_the_web_page_nothing()
        {
            program.load_feeder(3);
            int sides = biz_scanHistory.get_history().total_sum;
            using (web_page page = new web_page())
            {
                page.wait("connectMessage");
                click("界面测试 单页");
                // Counts go 1 then 3 because the two-side scan adds two files to the first.
                ProgramFixture.wait_until(() => Directory.GetFiles(program.data_dir, "测试*.jpeg").Length == 1, "one side not saved");
                ProgramFixture.wait_until(() => !config_environment.scan_state, "test scan not ended");
                // The last logged line is the folder the window just opened.
                Assert.Equal(program.data_dir, File.ReadAllLines(program.explorer_log).Last());

                click("界面测试 双页");
                ProgramFixture.wait_until(() => Directory.GetFiles(program.data_dir, "测试*.jpeg").Length == 3, "two sides not saved");
                ProgramFixture.wait_until(() => !config_environment.scan_state, "test scan not ended");
                Assert.Empty(Directory.GetFiles(program.data_dir, "*.bmp"));
                // Nothing may reach the web page within 1500 ms.
                Assert.Empty(page.drain(1500));
                // the statistics count the three sides
                Assert.Equal((sides + 3).ToString(), Regex.Match(control("累计扫描").Text, @"^累计扫描 (\d+) 面").Groups[1].Value);
            }
        }

        [Fact]
        public void data_folder_is_kept_and_its_free_space_and_statistics_shown()
        {
            string other = Path.Combine(Path.GetDirectoryName(program.data_dir), "other");
            program.main.Invoke(new Action(() => program.main.set_data_dir(other)));
            // A fresh Settings reads the persisted value, proving the folder was saved.
            Assert.Equal(other, new Settings().dataDir);
            Assert.Contains(other, control("数据存放位置").Text);
            // Restores the fixture folder so later tests write where the fixture expects.
            program.main.Invoke(new Action(() => program.main.set_data_dir(program.data_dir)));
            Assert.Equal(program.data_dir, new Settings().dataDir);

            Assert.Matches(@"^剩余空间：[1-9][0-9.]*[GM]$", control("剩余空间").Text);

            // the time shown is the last batch's: a batch of 1.6 s, then a quick one
            int sides = biz_scanHistory.get_history().total_sum;
            biz_scanHistory.start_new();
            Thread.Sleep(1600);
            biz_scanHistory.add_history();
            biz_scanHistory.end_new();
            biz_scanHistory.start_new();
            biz_scanHistory.add_history();
            biz_scanHistory.end_new();
            ProgramFixture.wait_until(() => control("累计扫描").Text.StartsWith("累计扫描 " + (sides + 2) + " 面"), "statistics not shown", 5);
            // The first batch lasted 1.6 s and would show 1秒, so 0秒 proves the quick last batch is
            // shown.
            Assert.Contains("上次用时 0分钟0秒", control("累计扫描").Text);
        }
    }
}

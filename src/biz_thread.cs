/*
 * Runs the TWAIN engine on its own thread with a message loop. start creates a handler form and a
 * Twain32 instance, configures the instance, wires its events to twain32_events and then blocks in
 * Application.Run on that form. Other code reaches the engine by invoking onto frm_handler, so
 * engine calls run on this thread.
 */
using QUANONEX.Scanner.Biz.twain32.form;
using QUANONEX.Scanner.Common;
using Saraff.Twain;
using System;
using System.Threading;
using System.Windows.Forms;

namespace QUANONEX.Scanner.Biz
{
    public class biz_thread
    {
        public Thread main_thread { get; set; }

        public frmHandler frm_handler { get; set; }

        public Twain32 engine;

        public void start()
        {
            // frm_handler and engine are set only once the new thread has run this far, not when
            // start returns.
            main_thread = new Thread(() =>
            {
                try
                {
                    frm_handler = new frmHandler();
                    engine = new Twain32();

                    // Sets the name of the application that uses the Twain32 component instance.
                    engine.AppProductName = "Saraff.Twain.NET";
                    // Sets the country code
                    engine.Country = TwCountry.CHINA;

                    // 强制禁用TWAIN2-规范
                    engine.IsTwain2Enable = false;

                    // Sets the language code
                    engine.Language = TwLanguage.CHINESE_SIMPLIFIED;

                    engine.ShowUI = false;

                    // The engine is parented to the handler form. Every setting and event hookup
                    // must come before Application.Run, because that call blocks this thread until
                    // the form closes.
                    engine.Parent = frm_handler;

                    // 初始化事件，为了传入engine对象
                    twain32_events.Init(engine);

                    // 注册事件
                    engine.AcquireCompleted += twain32_events._twain32_AcquireCompleted;
                    engine.AcquireError += twain32_events._twain32_AcquireError;
                    engine.EndXfer += twain32_events._twain32_EndXfer;
                    engine.XferDone += twain32_events._twain32_XferDone;
                    engine.SetupFileXferEvent += twain32_events._twain32_SetupFileXferEvent;
                    engine.FileXferEvent += twain32_events._twain32_FileXferEvent;
                    engine.DeviceEvent += twain32_events._twain32_DeviceEvent;

                    Application.Run(frm_handler);
                }
                catch (Exception ex)
                {
                    // An exception whose message contains this text ends the thread after a short
                    // log entry; any other is logged in full.
                    if (ex.Message.Contains("正在中止线程"))
                    {
                        LogManager.WriteLog("123");
                        return;
                    }
                    LogManager.WriteLog(ex);
                }
            });
            main_thread.Start();
        }
    }
}

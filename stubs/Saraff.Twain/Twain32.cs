/*
 * Stand-in for the Saraff.Twain TWAIN engine, with stand-in scanners behind it. The scanners are the
 * product names in SCANNER_SOURCES (';' between them); the feeder is the folder SCANNER_FEEDER, whose
 * files, in ordinal name order, are the sides of paper (one file a side). Like a real scanner it feeds
 * at its own pace: each side takes about 100 ms on the engine's thread. A transfer takes the side out of
 * the feeder; in File mode (XferMech) it writes the side as a BMP to the file the handler names, in any
 * other mode it only raises EndXfer. A side that is no image jams; a cancelled file transfer ends the
 * acquire with AcquireCompleted, as the library does.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Saraff.Twain
{
    public class Twain32
    {
        internal readonly Dictionary<TwCap, Capability> caps = new Dictionary<TwCap, Capability>();
        private string[] sources;
        private string source;

        public Twain32()
        {
            Capabilities = new TwainCapabilities(this);
        }

        public string AppProductName { get; set; }
        public TwCountry Country { get; set; }
        public bool IsTwain2Enable { get; set; }
        public TwLanguage Language { get; set; }
        public bool ShowUI { get; set; }
        /// <summary>The engine's window: transfers and the source's window run on its thread.</summary>
        public IWin32Window Parent { get; set; }
        public int SourceIndex { get; set; }
        public TwainCapabilities Capabilities { get; }

        public event EventHandler AcquireCompleted;
        public event EventHandler<AcquireErrorEventArgs> AcquireError;
        public event EventHandler<EndXferEventArgs> EndXfer;
        public event EventHandler<XferDoneEventArgs> XferDone;
        public event EventHandler<SetupFileXferEventArgs> SetupFileXferEvent;
        public event EventHandler<FileXferEventArgs> FileXferEvent;
        // 替身扫描仪没有设备事件
        public event EventHandler<DeviceEventEventArgs> DeviceEvent { add { } remove { } }

        /// <summary>
        /// Always returns true and loads no TWAIN data source manager, unlike the library; if
        /// SCANNER_SOURCES is unset, the source list is simply empty.
        /// </summary>
        public bool OpenDSM()
        {
            sources = (Environment.GetEnvironmentVariable("SCANNER_SOURCES") ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
            return true;
        }

        public void CloseDSM()
        {
            CloseDataSource();
            sources = null;
        }

        public int SourcesCount => dsm().Length;

        /// <summary>
        /// Every listed source counts as TWAIN 2 compatible in this stub, while the library reads
        /// this from the identity the source reports.
        /// </summary>
        public bool GetIsSourceTwain2Compatible(int index) => dsm()[index] != null;

        public string GetSourceProductName(int index) => dsm()[index];

        public bool OpenDataSource()
        {
            string[] list = dsm();
            if (SourceIndex < 0 || SourceIndex >= list.Length)
            {
                throw new TwainException(TwCC.NoDS, "No data source at index " + SourceIndex + ".");
            }
            source = list[SourceIndex];
            foreach (Capability c in caps.Values)
            {
                c.Reset();
            }
            return true;
        }

        /// <summary>
        /// Only forgets the source; the library also closes the source's session with the data
        /// source manager.
        /// </summary>
        public void CloseDataSource()
        {
            source = null;
        }

        public object GetCap(TwCap cap)
        {
            check_open();
            if (cap == TwCap.FeederLoaded)
            {
                return feeder().Length > 0;
            }
            return find(cap).get();
        }

        public void SetCap(TwCap cap, object value)
        {
            check_open();
            find(cap).set(value);
        }

        /// <summary>
        /// Returns at once; the source's window (ShowUI) or the transfers follow on Parent's thread.
        /// </summary>
        public void Acquire()
        {
            check_open();
            bool ui = ShowUI;
            ((Control)Parent).BeginInvoke(new Action(() =>
            {
                if (ui)
                {
                    show_ui();
                }
                else
                {
                    xfer(0);
                }
            }));
        }

        internal void check_open()
        {
            if (source == null)
            {
                throw new TwainException(TwCC.SeqError, "Data source is not open.");
            }
        }

        private string[] dsm() => sources ?? throw new TwainException(TwCC.SeqError, "Data source manager is not open.");

        private Capability find(TwCap cap) =>
            caps.TryGetValue(cap, out Capability c) ? c : throw new TwainException(TwCC.BadCap, "Capability " + cap + " is not supported.");

        private static string[] feeder()
        {
            string dir = Environment.GetEnvironmentVariable("SCANNER_FEEDER");
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return new string[0];
            }
            return Directory.GetFiles(dir).OrderBy(x => Path.GetFileName(x), StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The source's own window: Scan transfers, Cancel (or closing it) ends the acquire as cancelled.
        /// </summary>
        private void show_ui()
        {
            bool scan = false;
            Form form = new Form { Text = source, ClientSize = new Size(220, 56), StartPosition = FormStartPosition.CenterScreen };
            Button ok = new Button { Name = "Scan", Text = "Scan", Location = new Point(20, 16) };
            Button no = new Button { Name = "Cancel", Text = "Cancel", Location = new Point(120, 16) };
            ok.Click += (s, e) => { scan = true; form.Close(); };
            no.Click += (s, e) => form.Close();
            form.Controls.AddRange(new Control[] { ok, no });
            form.AcceptButton = ok;
            form.CancelButton = no;
            form.FormClosed += (s, e) =>
            {
                if (scan)
                {
                    xfer(0);
                }
                else
                {
                    AcquireError?.Invoke(this, new AcquireErrorEventArgs(new TwainException(TwCC.OperationError, "Acquire cancelled by the user.")));
                }
            };
            form.Show();
        }

        /// <summary>
        /// Transfers side n, then posts the next one, so the engine's messages go on between sides.
        /// </summary>
        private void xfer(int n)
        {
            try
            {
                // 进一面约 100 ms
                Thread.Sleep(100);
                string side = feeder().FirstOrDefault(), file = null;
                int count = (int)caps[TwCap.XferCount].value;
                if (n == 0 && side == null)
                {
                    throw new TwainException(TwCC.OperationError, "No paper in the feeder.");
                }
                if (side == null || (count >= 0 && n >= count))
                {
                    AcquireCompleted?.Invoke(this, EventArgs.Empty);
                    return;
                }
                // 先进纸（卡纸在此报出），再请调用方给文件名
                using (Bitmap image = read(side, (TwPixelType)caps[TwCap.PixelType].value))
                {
                    // 只有文件传输才存文件
                    if ((TwSX)caps[TwCap.XferMech].value == TwSX.File)
                    {
                        SetupFileXferEventArgs setup = new SetupFileXferEventArgs();
                        SetupFileXferEvent?.Invoke(this, setup);
                        if (setup.Cancel)
                        {
                            AcquireCompleted?.Invoke(this, EventArgs.Empty);
                            return;
                        }
                        image.Save(setup.FileName, ImageFormat.Bmp);
                        file = setup.FileName;
                    }
                }
                File.Delete(side);
                if (file != null)
                {
                    FileXferEvent?.Invoke(this, new FileXferEventArgs(file));
                }
                XferDone?.Invoke(this, new XferDoneEventArgs());
                EndXfer?.Invoke(this, new EndXferEventArgs());
                ((Control)Parent).BeginInvoke(new Action(() => xfer(n + 1)));
            }
            catch (Exception ex)
            {
                AcquireError?.Invoke(this, new AcquireErrorEventArgs(ex as TwainException ?? new TwainException(TwCC.OperationError, ex.Message)));
            }
        }

        /// <summary>
        /// Reads a side as a 24bpp bitmap in the pixel type's colours (BW: threshold at half grey).
        /// </summary>
        private static Bitmap read(string path, TwPixelType type)
        {
            Bitmap bmp;
            try
            {
                using (FileStream fs = File.OpenRead(path))
                using (Image img = Image.FromStream(fs))
                {
                    // The library hands over BW and Gray images at the 1 or 8 bits per pixel that
                    // BitDepth reports; this stub keeps every pixel type at 24 bits and only
                    // recolours the pixels.
                    bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format24bppRgb);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.DrawImage(img, 0, 0, img.Width, img.Height);
                    }
                }
            }
            catch (Exception)
            {
                throw new TwainException(TwCC.PaperJam, "Paper jam: " + Path.GetFileName(path));
            }
            if (type != TwPixelType.RGB)
            {
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                byte[] px = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, px, 0, px.Length);
                for (int y = 0; y < data.Height; y++)
                {
                    for (int i = y * data.Stride, end = i + data.Width * 3; i < end; i += 3)
                    {
                        // BGR 顺序
                        int v = (px[i] * 114 + px[i + 1] * 587 + px[i + 2] * 299) / 1000;
                        if (type == TwPixelType.BW)
                        {
                            v = v < 128 ? 0 : 255;
                        }
                        px[i] = px[i + 1] = px[i + 2] = (byte)v;
                    }
                }
                Marshal.Copy(px, 0, data.Scan0, px.Length);
                bmp.UnlockBits(data);
            }
            return bmp;
        }

        public sealed class Enumeration
        {
            private readonly object[] items;

            internal Enumeration(object[] _items, int current)
            {
                items = _items;
                CurrentIndex = current;
            }

            public object this[int index] => items[index];
            public int Count => items.Length;
            public int CurrentIndex { get; }
        }

        public class SerializableCancelEventArgs : EventArgs
        {
            public bool Cancel { get; set; }
        }

        public sealed class SetupFileXferEventArgs : SerializableCancelEventArgs
        {
            public string FileName { get; set; }
        }

        public sealed class ImageFileXfer
        {
            internal ImageFileXfer(string file)
            {
                FileName = file;
            }

            public string FileName { get; }
        }

        public sealed class FileXferEventArgs : EventArgs
        {
            internal FileXferEventArgs(string file)
            {
                ImageFileXfer = new ImageFileXfer(file);
            }

            public ImageFileXfer ImageFileXfer { get; }
        }

        public sealed class AcquireErrorEventArgs : EventArgs
        {
            internal AcquireErrorEventArgs(TwainException ex)
            {
                Exception = ex;
            }

            public TwainException Exception { get; }
        }

        public sealed class XferDoneEventArgs : EventArgs { }
        public sealed class EndXferEventArgs : EventArgs { }
        public sealed class DeviceEventEventArgs : EventArgs { }
    }
}

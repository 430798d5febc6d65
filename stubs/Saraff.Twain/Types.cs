/*
 * Stand-in for the Saraff.Twain TWAIN engine, with stand-in scanners behind it: the TWAIN constants,
 * the exception and the capabilities the callers use. Enum values are the TWAIN spec's own.
 */
using System;
using System.Linq;

namespace Saraff.Twain
{
    /// <summary>
    /// Only the capabilities the callers use are listed; the TWAIN spec, and the library's TwCap,
    /// have many more.
    /// </summary>
    public enum TwCap : ushort
    {
        XferCount = 0x0001, PixelType = 0x0101, XferMech = 0x0103, FeederEnabled = 0x1002, FeederLoaded = 0x1003,
        Indicators = 0x100b, DuplexEnabled = 0x1013, Brightness = 0x1101, Contrast = 0x1103, ImageFileFormat = 0x110c,
        XResolution = 0x1118, YResolution = 0x1119, SupportedSizes = 0x1122, BitDepth = 0x112b, AutoSize = 0x1156
    }

    public enum TwCC : ushort
    {
        Bummer = 1, LowMemory = 2, NoDS = 3, MaxConnections = 4, OperationError = 5, BadCap = 6,
        BadProtocol = 9, BadValue = 10, SeqError = 11, PaperJam = 20
    }

    public enum TwSS : ushort { None = 0, A4 = 1, A3 = 11 }

    public enum TwSX : ushort { Native = 0, File = 1 }

    public enum TwFF : ushort { Bmp = 2 }

    /// <summary>
    /// TWAIN also defines further pixel types, such as Palette and CMY, which this stub leaves out.
    /// </summary>
    public enum TwPixelType : ushort { BW = 0, Gray = 1, RGB = 2 }

    public enum TwCountry : ushort { CHINA = 86 }

    public enum TwLanguage : ushort { CHINESE_SIMPLIFIED = 41 }

    public class TwainException : Exception
    {
        public TwainException(TwCC code, string message) : base(message)
        {
            ConditionCode = code;
        }

        public TwCC ConditionCode { get; }
    }

    /// <summary>
    /// One capability of the open source: keeps what is set and offers the values in offered
    /// (null: any value of the initial value's type).
    /// </summary>
    public class Capability
    {
        private readonly Twain32 twain;
        private readonly TwCap cap;
        private readonly object initial;
        internal object value;
        internal Func<object[]> offered;
        internal bool supported = true;

        internal Capability(Twain32 _twain, TwCap _cap, object _initial, params object[] items)
        {
            twain = _twain;
            cap = _cap;
            initial = value = _initial;
            offered = items.Length == 0 ? null : (Func<object[]>)(() => items);
            twain.caps[cap] = this;
        }

        public Twain32.Enumeration Get() => (Twain32.Enumeration)twain.GetCap(cap);

        public void Set(object v) => twain.SetCap(cap, v);

        public void Reset()
        {
            twain.check_open();
            value = initial;
        }

        internal Twain32.Enumeration get()
        {
            object[] items = offered?.Invoke() ?? new[] { value };
            return new Twain32.Enumeration(items, Math.Max(0, Array.IndexOf(items, value)));
        }

        internal void set(object v)
        {
            Type type = initial.GetType();
            if (v.GetType() != type)
            {
                v = type.IsEnum ? Enum.ToObject(type, v) : Convert.ChangeType(v, type);
            }
            if (offered != null && !offered().Contains(v))
            {
                throw new TwainException(TwCC.BadValue, "Data parameter out of range.");
            }
            value = v;
        }

        public override string ToString() => cap + (supported ? ": supported" : ": not supported");
    }

    public class TwainCapabilities
    {
        internal TwainCapabilities(Twain32 tw)
        {
            PixelType = new Capability(tw, TwCap.PixelType, TwPixelType.BW, TwPixelType.BW, TwPixelType.Gray, TwPixelType.RGB);
            // 位深随像素类型：BW 1，Gray 8，RGB 24
            BitDepth = new Capability(tw, TwCap.BitDepth, 1) { offered = () => new object[] { new[] { 1, 8, 24 }[(int)(TwPixelType)PixelType.value] } };
            SupportedSizes = new Capability(tw, TwCap.SupportedSizes, TwSS.A4, TwSS.None, TwSS.A4, TwSS.A3);
            DuplexEnabled = new Capability(tw, TwCap.DuplexEnabled, false, false, true);
            FeederEnabled = new Capability(tw, TwCap.FeederEnabled, true, false, true);
            XferCount = new Capability(tw, TwCap.XferCount, -1);
            Brightness = new Capability(tw, TwCap.Brightness, 0f);
            Contrast = new Capability(tw, TwCap.Contrast, 0f);
            XResolution = new Capability(tw, TwCap.XResolution, 200f);
            YResolution = new Capability(tw, TwCap.YResolution, 200f);
            XferMech = new Capability(tw, TwCap.XferMech, TwSX.Native, TwSX.Native, TwSX.File);
            ImageFileFormat = new Capability(tw, TwCap.ImageFileFormat, TwFF.Bmp, TwFF.Bmp);
            // 替身扫描仪不会自动裁切纸张
            AutoSize = new Capability(tw, TwCap.AutoSize, false, false, true) { supported = false };
            new Capability(tw, TwCap.Indicators, true, false, true);
        }

        public Capability PixelType { get; }
        public Capability BitDepth { get; }
        public Capability SupportedSizes { get; }
        public Capability DuplexEnabled { get; }
        public Capability FeederEnabled { get; }
        public Capability XferCount { get; }
        public Capability Brightness { get; }
        public Capability Contrast { get; }
        public Capability XResolution { get; }
        public Capability YResolution { get; }
        public Capability XferMech { get; }
        public Capability ImageFileFormat { get; }
        public Capability AutoSize { get; }
    }
}

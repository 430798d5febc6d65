/*
 * Stand-in for WIA (Windows Image Acquisition), a COM component of Windows: the types and members
 * Device_Scanner uses, for a machine with no WIA device, so connecting and transferring fail as
 * WIA does when no device is there.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WIA
{
    public class FormatID
    {
        public const string wiaFormatTIFF = "{B96B3CB1-0728-11D3-9D7B-0000F81EF32E}";
    }

    public class Property
    {
        public int PropertyID { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int SubType { get; set; }
        public object Value { get; set; }
    }

    public interface IProperties : IEnumerable
    {
        Property this[object id] { get; }
    }

    public class Properties : List<Property>, IProperties
    {
        public Property this[object id]
        {
            get { return Find(p => p.PropertyID == System.Convert.ToInt32(id)); }
        }
    }

    public class Item
    {
        public IProperties Properties { get; } = new Properties();
    }

    public class Device
    {
        public IProperties Properties { get; } = new Properties();
        public List<Item> Items { get; } = new List<Item>();
    }

    public class DeviceInfo
    {
        public Device Connect()
        {
            throw no_device();
        }

        internal static COMException no_device()
        {
            // WIA_S_NO_DEVICE_AVAILABLE
            return new COMException("No WIA device is available.", unchecked((int)0x80210015));
        }
    }

    public interface ImageFile
    {
        void SaveFile(string fileName);
    }

    public class ImageFileClass : ImageFile
    {
        public void SaveFile(string fileName)
        {
            throw DeviceInfo.no_device();
        }
    }

    public class CommonDialogClass
    {
        public object ShowTransfer(Item item, string formatID, bool cancelError)
        {
            throw DeviceInfo.no_device();
        }
    }
}

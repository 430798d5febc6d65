/*
 * Writes scan settings into a WIA item's properties before it is scanned. AdjustScannerSettings
 * sets nine properties by numeric id through SetWIAProperty, which assigns Value to the property
 * found under that id. colorMode goes to the intent property, and the single resolution value is
 * written to two ids.
 */
using WIA;

namespace QUANONEX.Scanner.Biz {
    /// <summary>
    /// WIA 扫描参数
    /// </summary>
    public partial class Device_Scanner {
        private static void SetWIAProperty(IProperties properties, object id, object value) {
            properties[id].Value = value;
        }

        private static void AdjustScannerSettings(Item item, int resolution, int left, int top, int width, int height, int brightness, int contrast, int colorMode) {
            SetWIAProperty(item.Properties, 6146, colorMode);//intent
            SetWIAProperty(item.Properties, 6147, resolution);
            SetWIAProperty(item.Properties, 6148, resolution);
            SetWIAProperty(item.Properties, 6149, left);
            SetWIAProperty(item.Properties, 6150, top);
            SetWIAProperty(item.Properties, 6151, width);
            SetWIAProperty(item.Properties, 6152, height);
            SetWIAProperty(item.Properties, 6154, brightness);
            SetWIAProperty(item.Properties, 6155, contrast);
        }
    }
}

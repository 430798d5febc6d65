/*
 * Reply listing failed-image counts per batch for one subject. The list is created in the
 * constructor, so callers can add rows without checking for null.
 */
using System.Collections.Generic;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_getFailedImage : response_base
    {
        public response_getFailedImage()
        {
            action = "getFailedImage";
            data = new List<response_getFailedImage_data>();
        }
        public string subjectCode { get; set; }

        public List<response_getFailedImage_data> data { get; set; }
    }

    public class response_getFailedImage_data
    {
        public string batchNumber { get; set; }
        public int failedNumber { get; set; }
    }
}

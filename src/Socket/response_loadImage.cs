/*
 * Reply with action "loadImage" listing a batch's images, each with an index, name, full name and
 * URL. The list starts empty, so a batch without images returns an empty list rather than null.
 */
using System.Collections.Generic;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_loadImage : response_base
    {
        public response_loadImage()
        {
            action = "loadImage";
            data = new List<response_loadImage_data>();
        }

        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
        public List<response_loadImage_data> data { get; set; }
    }

    public class response_loadImage_data
    {
        public int fileIndex { get; set; }
        public string fileName { get; set; }
        public string fileFullName { get; set; }
        public string fileUrl { get; set; }
    }
}

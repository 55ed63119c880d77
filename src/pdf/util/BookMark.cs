/*
 * Holds one outline entry: a title, a page or source file, and nested child entries.
 */
using System.Collections.Generic;

namespace xy.pdf.util
{
    public class BookMark
    {
        public string name { get; set; }
        public string ExtractFile { get; set; }
        public int pageNo { get; set; }
        public List<BookMark> child { get; set; }
    }
}

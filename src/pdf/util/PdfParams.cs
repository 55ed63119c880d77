/*
 * Carries a merge job's settings: the output path, document info fields, a password, watermark
 * text, a page number template with how many leading pages go unnumbered, and the source files in
 * order.
 */
using System.Collections.Generic;

namespace xy.pdf.util
{
    public class PdfParams
    {
        public string outFile { get; set; }
        public string Producer { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string Creator { get; set; }
        public string JYM { get; set; }
        public string PWD { get; set; }
        public string Subject { get; set; }
        public string pageNo { get; set; }
        public string waterMark { get; set; }
        public int skipPages { get; set; }
        public List<MergeFile> MergeFiles { get; set; }
    }
}

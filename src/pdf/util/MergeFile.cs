/*
 * Pairs a merge source's path with its page count for offset lookups.
 */
namespace xy.pdf.util
{
    public class MergeFile
    {
        public string filePath { get; set; }
        public int pageCount { get; set; }
    }
}

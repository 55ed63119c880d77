/*
 * Rewrites a PDF through iText into a new file; LoadXml falls back on this when PDFsharp cannot
 * open a source.
 */
using iText.Kernel.Pdf;

namespace xy.mergepdf
{
    public  class PdfIText
    {
        public static void SaveAsPdf(string srcFilePath, string dstFilePath)
        {
            using (var srcPdfDoc = new PdfReader(srcFilePath))
            using (var dstPdfDoc = new PdfDocument(srcPdfDoc, new PdfWriter(dstFilePath)))
            {
                dstPdfDoc.Close();
            }
        }
    }
}

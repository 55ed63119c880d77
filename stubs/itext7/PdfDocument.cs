// Stand-in for iText 7's kernel (namespace iText.Kernel.Pdf): NuGet serves no itext7 package here.
// It holds only what PdfIText.SaveAsPdf calls, and hands the work on to iTextSharp.LGPLv2.Core:
// its reader opens the source (rebuilding a broken cross-reference table) and a stamper writes it out again.
using System;
using System.IO;
using Lgpl = iTextSharp.text.pdf;

namespace iText.Kernel.Pdf
{
    public class PdfReader : IDisposable
    {
        internal readonly Lgpl.PdfReader Reader;

        public PdfReader(string filename)
        {
            Reader = new Lgpl.PdfReader(filename);
        }

        public void Dispose()
        {
            Reader.Close();
        }
    }

    public class PdfWriter
    {
        internal readonly string FilePath;

        public PdfWriter(string filename)
        {
            FilePath = filename;
        }
    }

    public class PdfDocument : IDisposable
    {
        private readonly FileStream output;
        private Lgpl.PdfStamper stamper;

        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            output = new FileStream(writer.FilePath, FileMode.Create, FileAccess.Write);
            stamper = new Lgpl.PdfStamper(reader.Reader, output);
        }

        public void Close()
        {
            if (stamper == null)
            {
                return;
            }
            stamper.Close();
            stamper = null;
            output.Dispose();
        }

        public void Dispose()
        {
            Close();
        }
    }
}

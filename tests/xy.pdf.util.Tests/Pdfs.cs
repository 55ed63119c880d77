using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// DocFunc writes to Console.Out, which a test of getBookMark reads
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace xy.pdf.util.Tests
{
    /// <summary>Input PDFs made with PDFsharp, and what the tests read back; fonts set once as Program.Main sets them.</summary>
    static class Pdfs
    {
        static Pdfs()
        {
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            GlobalFontSettings.FontResolver = new XyFontResolver();
        }

        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "xy.pdf.util.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A PDF of blank pages; rotations gives each page's Rotate, outlines adds X1 (page 0) with X1.1 (page 1) and X2 (page 2).</summary>
        public static string Make(string dir, string name, int pages, int[] rotations = null, bool outlines = false)
        {
            var path = Path.Combine(dir, name);
            using (var doc = new PdfDocument())
            {
                doc.Info.Title = name;
                for (int i = 0; i < pages; i++)
                {
                    doc.AddPage().Rotate = rotations == null ? 0 : rotations[i];
                }
                if (outlines)
                {
                    doc.Outlines.Add("X1", doc.Pages[0]).Outlines.Add("X1.1", doc.Pages[1]);
                    doc.Outlines.Add("X2", doc.Pages[2]);
                }
                doc.Save(path);
            }
            return path;
        }

        /// <summary>The outline tree, one line per outline: depth, title and the index of its page.</summary>
        public static List<string> Outlines(PdfDocument doc)
        {
            var lines = new List<string>();
            var pages = doc.Pages.Cast<PdfPage>().ToList();
            void Walk(PdfOutlineCollection outlines, int depth)
            {
                foreach (var o in outlines)
                {
                    lines.Add(new string(' ', depth) + o.Title + "@" + pages.IndexOf(o.DestinationPage));
                    Walk(o.Outlines, depth + 1);
                }
            }
            Walk(doc.Outlines, 0);
            return lines;
        }

        /// <summary>The operators of a page's content, in order.</summary>
        public static List<COperator> Operators(PdfPage page)
        {
            return ContentReader.ReadContent(page).OfType<COperator>().ToList();
        }

        /// <summary>How many strings a page's content shows (Tj operators).</summary>
        public static int ShownStrings(PdfPage page)
        {
            return Operators(page).Count(o => o.Name == "Tj");
        }
    }
}

/*
 * Checks DocFunc's PDF operations against files that Pdfs builds in a fresh temporary folder for
 * each test: merging, page numbering, watermarking with sample outlines, re-saving, printing
 * outlines to the console, and the page offset and bookmark lookups. Each test makes its inputs,
 * runs one DocFunc method and reads the output back with PDFsharp in Import mode. It then compares
 * page rotations, outline lines, info fields, or counts of shown strings and cm transforms.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace xy.pdf.util.Tests
{
    public class DocFuncTests
    {
        /// <summary>
        /// Lists each page's Rotate value in page order, so one array shows both that pages kept
        /// their order and that they kept their orientation.
        /// </summary>
        static int[] Rotations(string path)
        {
            using (var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                return doc.Pages.Cast<PdfPage>().Select(p => p.Rotate).ToArray();
            }
        }

        /// <summary>
        /// Gives each cm operator of the page content as its operands joined by spaces, so the
        /// placement transforms of two pages can be compared as plain strings.
        /// </summary>
        static string[] Transforms(PdfPage page)
        {
            return Pdfs.Operators(page).Where(o => o.Name == "cm").Select(o => string.Join(" ", o.Operands.Select(x => x.ToString()))).ToArray();
        }

        [Fact]
        public void MergePdfSharp_merges_all_pages_in_order()
        {
            var dir = Pdfs.NewFolder();
            var a = Pdfs.Make(dir, "a.pdf", 2, rotations: new[] { 0, 90 });
            var b = Pdfs.Make(dir, "b.pdf", 3, rotations: new[] { 180, 270, 0 });
            var outFile = Path.Combine(dir, "out.pdf");

            // Distinct rotations 0, 90 then 180, 270, 0 show that b's three pages follow a's two
            // in their own order; a missing second source must make the merge return false.
            Assert.True(DocFunc.MergePdfSharp(new[] { a, b }, outFile));
            Assert.Equal(new[] { 0, 90, 180, 270, 0 }, Rotations(outFile));
            Assert.False(DocFunc.MergePdfSharp(new[] { a, Path.Combine(dir, "missing.pdf") }, Path.Combine(dir, "out2.pdf")));
        }

        [Fact]
        public void WritePageNo_numbers_every_page_upright_as_the_job_file_does()
        {
            var dir = Pdfs.NewFolder();
            // Rotations 0, 90, 180 and 270 give each page a different orientation for the number
            // to be placed on.
            var src = Pdfs.Make(dir, "src.pdf", 4, rotations: new[] { 0, 90, 180, 270 });
            var dst = Path.Combine(dir, "dst.pdf");

            DocFunc.WritePageNo(src, dst);

            using (var numbered = PdfReader.Open(dst, PdfDocumentOpenMode.Import))
            using (var byJob = PdfReader.Open(src, PdfDocumentOpenMode.Modify))
            {
                // Numbers an in-memory copy with the job template ${pageNo}; one shown string per
                // page and equal cm transforms mean the path-based call places the number just as
                // the job does.
                DocFunc.WritePageNo(byJob, "${pageNo}");
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(1, Pdfs.ShownStrings(numbered.Pages[i]));
                    Assert.Equal(Transforms(byJob.Pages[i]), Transforms(numbered.Pages[i]));
                }
            }
        }

        [Fact]
        public void PdfWaterMark_adds_sample_outlines_and_info()
        {
            var dir = Pdfs.NewFolder();
            var src = Pdfs.Make(dir, "six.pdf", 6);
            var dst = Path.Combine(dir, "marked.pdf");

            // Six pages are used so that every expected sample outline has a page to point at.
            DocFunc.PdfWaterMark(src, dst);

            using (var doc = PdfReader.Open(dst, PdfDocumentOpenMode.Import))
            {
                // One leading space per depth level: the second entry sits at page 3 with two
                // children at pages 4 and 5.
                Assert.Equal(new[] { "第一章@0", "第二章@3", " 2.1@4", " 2.2@5" }, Pdfs.Outlines(doc));
                Assert.Equal(new[] { "测试文件123", "测试", "示例单位", "xy.pdf.util" }, new[] { doc.Info.Title, doc.Info.Subject, doc.Info.Author, doc.Info.Creator });
                // Every page is expected to show exactly two strings after marking.
                Assert.All(doc.Pages.Cast<PdfPage>(), p => Assert.Equal(2, Pdfs.ShownStrings(p)));
            }

            // a shorter source is still marked and saved, with the outlines its pages have
            DocFunc.PdfWaterMark(Pdfs.Make(dir, "four.pdf", 4), dst);
            using (var doc = PdfReader.Open(dst, PdfDocumentOpenMode.Import))
            {
                // With a four-page source, only the outline on page 0 is expected.
                Assert.Equal(new[] { "第一章@0" }, Pdfs.Outlines(doc));
            }
        }

        [Fact]
        public void SaveAsPdf_keeps_the_pages()
        {
            var dir = Pdfs.NewFolder();
            var src = Pdfs.Make(dir, "src.pdf", 3, rotations: new[] { 0, 90, 270 });
            var dst = Path.Combine(dir, "dst.pdf");

            // Re-saving must keep each page's rotation in its original order.
            DocFunc.SaveAsPdf(src, dst);

            Assert.Equal(new[] { 0, 90, 270 }, Rotations(dst));
        }

        [Fact]
        public void GetBookMark_prints_title_outlines_and_pages()
        {
            var src = Pdfs.Make(Pdfs.NewFolder(), "outlined.pdf", 3, outlines: true);
            var output = new StringWriter();
            var console = Console.Out;
            // getBookMark writes to Console.Out, so a StringWriter is swapped in and the original
            // writer is restored in finally, even if the call throws.
            Console.SetOut(output);
            try
            {
                DocFunc.getBookMark(src);
            }
            finally
            {
                Console.SetOut(console);
            }

            // The first line is the document title, which Pdfs.Make set to the file name; the
            // outline titles and their page lines follow.
            Assert.Equal(new[] { "outlined.pdf", "X1", "X1.1", "Page No: 0", "X2", "Page No: 2" },
                output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void Finds_the_pages_and_bookmarks_of_merge_files()
        {
            var files = new List<MergeFile>
            {
                new MergeFile { filePath = "a.pdf", pageCount = 2 },
                new MergeFile { filePath = "b.pdf", pageCount = 3 },
                new MergeFile { filePath = "c.pdf", pageCount = 1 },
            };
            // getPageCount yields the index of a file's first page in the merged output: a.pdf
            // starts at 0, c.pdf after 2 + 3 pages at 5, and an unlisted path gives -1.
            Assert.Equal(0, DocFunc.getPageCount(files, "a.pdf"));
            Assert.Equal(5, DocFunc.getPageCount(files, "c.pdf"));
            Assert.Equal(-1, DocFunc.getPageCount(files, "z.pdf"));

            var fourth = new BookMark { name = "4", ExtractFile = "c.pdf" };
            var tree = new List<BookMark>
            {
                new BookMark { name = "1", child = new List<BookMark> { new BookMark { name = "2", child = new List<BookMark> {
                    new BookMark { name = "3", child = new List<BookMark> { fourth } } } } } },
            };
            // The match sits three levels deep, so the search must descend through child lists;
            // Assert.Same requires that very instance back, and null when no node has the path.
            Assert.Same(fourth, DocFunc.getBookMarkByExtractFile(tree, "c.pdf"));
            Assert.Null(DocFunc.getBookMarkByExtractFile(tree, "b.pdf"));
        }
    }
}

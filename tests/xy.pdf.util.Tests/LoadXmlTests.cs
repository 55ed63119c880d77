/*
 * Drives DocFunc.LoadXml with job XML strings and checks the merged PDF it writes: page count,
 * nested outlines including those carried over from a source, document info, strings shown per
 * page and owner-password encryption. Further cases show that a job without MergeFiles or with a
 * missing source writes nothing, that bookmarks past the last page are dropped, and that a source
 * PDFsharp cannot open is still merged.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace xy.pdf.util.Tests
{
    public class LoadXmlTests
    {
        /// <summary>
        /// Puts outFile and the raw attributes on the job element, followed by MergeFiles and a
        /// bookmarks element; values are concatenated without escaping, so a path holding an
        /// apostrophe would break the attribute.
        /// </summary>
        static string Job(string outFile, string attributes, string mergeFiles, string bookmarks = "")
        {
            return "<job outFile='" + outFile + "' " + attributes + ">" + mergeFiles + "<bookmarks>" + bookmarks + "</bookmarks></job>";
        }

        static string MergeFiles(params string[] files)
        {
            // Each path becomes one filePath element, in the order the files are to be merged.
            return "<MergeFiles>" + string.Concat(files.Select(f => "<filePath>" + f + "</filePath>")) + "</MergeFiles>";
        }

        [Fact]
        public void Merges_by_job_file()
        {
            var dir = Pdfs.NewFolder();
            var a = Pdfs.Make(dir, "a.pdf", 2, rotations: new[] { 0, 90 });
            // b carries Pdfs.Make's sample outlines, so the test can see source outlines placed
            // inside the merged tree.
            var b = Pdfs.Make(dir, "b.pdf", 3, outlines: true);
            var c = Pdfs.Make(dir, "c.pdf", 1);
            var outFile = Path.Combine(dir, "out.pdf");

            DocFunc.LoadXml(Job(outFile,
                "Title='合并' Author='张三' Subject='合同' Creator='xy' JYM='J123' PWD='owner' waterMark='水印' pageNo='第${pageNo}页 共${TotalPage}页' skipPages='1'",
                MergeFiles(a, b, c),
                "<bookmark name='封面' pageNo='0'><bookmark name='正文' ExtractFile='" + a + "'><bookmark name='三' pageNo='1'><bookmark name='四' pageNo='5'/></bookmark></bookmark></bookmark>" +
                "<bookmark name='B' ExtractFile='" + b + "'/>" +
                "<bookmark name='C' pageNo='0' ExtractFile='" + c + "'/>"));

            using (var doc = PdfReader.Open(outFile, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(6, doc.PageCount);
                // B, with ExtractFile b and no pageNo, lands on b's first page, 2, and takes b's
                // outlines shifted by 2 (X1 0→2, X1.1 1→3, X2 2→4); C's pageNo 0 counts from c's
                // first page, 5, after a's 2 and b's 3 pages.
                Assert.Equal(new[] { "封面@0", " 正文@0", "  三@1", "   四@5", "B@2", " X1@2", "  X1.1@3", " X2@4", "C@5" }, Pdfs.Outlines(doc));
                Assert.Equal("合并", doc.Info.Title);
                Assert.Equal("张三", doc.Info.Author);
                Assert.Equal("xy", doc.Info.Creator);
                // the skipped first page has the watermark and JYM, every other page its page number too
                Assert.Equal(new[] { 2, 3, 3, 3, 3, 3 }, doc.Pages.Cast<PdfPage>().Select(Pdfs.ShownStrings));
            }
            // PWD is the owner password: the file is encrypted, and changing it takes that password
            Assert.ThrowsAny<System.Exception>(() => PdfReader.Open(outFile, PdfDocumentOpenMode.Modify).Dispose());
            PdfReader.Open(outFile, "owner", PdfDocumentOpenMode.Modify).Dispose();
        }

        [Fact]
        public void Answers_its_mistakes()
        {
            var dir = Pdfs.NewFolder();
            var a = Pdfs.Make(dir, "a.pdf", 2);
            var outFile = Path.Combine(dir, "out.pdf");

            // no MergeFiles element: nothing is written
            DocFunc.LoadXml("<job outFile='" + outFile + "'/>");
            Assert.False(File.Exists(outFile));

            // a merge file that doesn't exist: nothing is written
            DocFunc.LoadXml(Job(outFile, "", MergeFiles(a, Path.Combine(dir, "missing.pdf"))));
            Assert.False(File.Exists(outFile));

            // a bookmark past the last page is skipped, the others are kept
            DocFunc.LoadXml(Job(outFile, "", MergeFiles(a),
                "<bookmark name='past' pageNo='2'/><bookmark name='last' pageNo='1'><bookmark name='past child' pageNo='9'/></bookmark>"));
            using (var doc = PdfReader.Open(outFile, PdfDocumentOpenMode.Import))
            {
                // a.pdf has pages 0 and 1, so "past" at 2 and the child at 9 are dropped while
                // their in-range parent "last" stays.
                Assert.Equal(new[] { "last@1" }, Pdfs.Outlines(doc));
            }
        }

        [Fact]
        public void Merges_a_file_that_PDFsharp_cannot_open_through_PdfIText()
        {
            var dir = Pdfs.NewFolder();
            var a = Pdfs.Make(dir, "a.pdf", 1);
            var broken = Pdfs.Make(dir, "broken.pdf", 2);
            var text = File.ReadAllText(broken, System.Text.Encoding.Latin1);
            // Rewriting the startxref offset to 999 points readers at a wrong cross-reference
            // position, which PDFsharp rejects, as the next line asserts.
            File.WriteAllText(broken, Regex.Replace(text, @"startxref\s+\d+", "startxref\n999"), System.Text.Encoding.Latin1);
            Assert.ThrowsAny<System.Exception>(() => PdfReader.Open(broken, PdfDocumentOpenMode.Import));
            var outFile = Path.Combine(dir, "out.pdf");

            DocFunc.LoadXml(Job(outFile, "", MergeFiles(a, broken), "<bookmark name='broken' ExtractFile='" + broken + "'/>"));

            using (var doc = PdfReader.Open(outFile, PdfDocumentOpenMode.Import))
            {
                // One page from a plus two from broken make three, and the bookmark naming broken
                // as ExtractFile points at its first page, index 1.
                Assert.Equal(3, doc.PageCount);
                Assert.Equal(new[] { "broken@1" }, Pdfs.Outlines(doc));
            }
        }
    }
}

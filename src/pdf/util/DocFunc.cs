/*
 * Builds one PDF from several source PDFs with PDFsharp, either through direct calls or through an
 * XML job passed to LoadXml. LoadXml parses root attributes, a MergeFiles list and a bookmark tree
 * up to four levels deep. It then copies every page into one output document in list order,
 * recording each file's page count and a running start index. Afterwards it stamps page labels
 * (WritePageNo) and a watermark (PdfWaterMark), writes the bookmark tree as outlines, sets
 * metadata and an owner password, and saves. getPageCount and getBookMarkByExtractFile link
 * bookmarks to merged files by exact path, which only gives real page numbers after the merge loop
 * has filled in page counts.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using xy.mergepdf;


namespace xy.pdf.util
{
    /// <summary>
    /// Holds only static methods; no state is kept between calls.
    /// </summary>
    public class DocFunc
    {

        /// <summary>
        /// Merge multiple PDF files into a single PDF file.
        /// </summary>
        /// <param name="inFiles">The files need to be merged.</param>
        /// <param name="outFilePath"></param>
        /// <returns>Whether it is successful.</returns>
        public static bool MergePdfSharp(IEnumerable<string> inFiles, string outFilePath)
        {
            try
            {
                // Open the output document
                using (var outputDocument = new PdfDocument())
                {
                    // Files are appended in enumeration order, and each one is opened in Import
                    // mode, which PDFsharp needs before its pages can be copied into another
                    // document.
                    foreach (var inFile in inFiles)
                    {
                        // Open the file to import.
                        using (var inputDocument = PdfReader.Open(inFile, PdfDocumentOpenMode.Import))
                        {
                            for (int pageNo = 0; pageNo < inputDocument.PageCount; pageNo++)
                            {
                                Console.WriteLine(string.Format("Page {0} of {1}", pageNo + 1, inputDocument.PageCount));
                                outputDocument.AddPage(inputDocument.Pages[pageNo]);
                            }

                         
                        }
                    }
                    // Save the document...
                    outputDocument.Save(outFilePath);
                }
                // True is returned only after Save has finished; any exception from opening,
                // copying or saving is printed and turned into false, so callers must check the
                // result.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Failed to write output file: {0}.", ex));
                return false;
            }
        }

        /// <summary>
        /// Opens srcFilePath, writes the label 第n页 共N页 in a 14-point font on every page, and saves
        /// to dstFilePath. n counts from 1 over all pages and N is the total page count.
        /// </summary>
        public static void WritePageNo(string srcFilePath, string dstFilePath)
        {

            var pdf = PdfReader.Open(srcFilePath);
            XPdfFontOptions font_encoding = new XPdfFontOptions(PdfFontEncoding.Unicode);
            //设置字体
            var simhei_ttf = Path.Combine(AppContext.BaseDirectory, "fonts", "simhei.ttf");
            XFont font = null;
            // The simhei.ttf file only decides which family name is requested: "Hans" when the
            // file exists under the app's fonts folder, otherwise "黑体". The font data itself comes
            // through the global font settings.
            if (System.IO.File.Exists(simhei_ttf))
            {
                font = new XFont("Hans", 14, XFontStyleEx.Regular, font_encoding);
            }
            else
            {
                font = new XFont("黑体", 14, XFontStyleEx.Regular, font_encoding);
            }
            int pageNo = 0;
            foreach (var page in pdf.Pages)
            {
                // The pre-increment makes the first page read 1; with 12 pages the labels run from
                // 第1页 共12页 to 第12页 共12页.
                var txt = "第" + (++pageNo) + "页 共" + pdf.PageCount + "页";
                XGraphics graph = XGraphics.FromPdfPage(page);
                // 将原点设置到页面中心
                if ((int)page.Rotation == 180)
                {
                    // For Rotation 180 the frame is turned 180 degrees about the page centre
                    // (translate to centre, rotate, translate back). On a 595x842 page the band
                    // (0,762,595,80) therefore lands over y 0..80 of the unrotated page.
                    graph.TranslateTransform(page.Width / 2, page.Height / 2);
                    graph.RotateTransform(180);
                    graph.TranslateTransform(-page.Width / 2, -page.Height / 2);
                    graph.DrawString(txt, font, XBrushes.Black, new XRect(0, page.Height.Point - 80, page.Width.Point, 80), XStringFormats.Center);
                }
                else if ((int)page.Rotation == 90)
                {
                    // Rotation 90 turns the frame by -90, the opposite direction. The second
                    // translate swaps width and height because, after the turn, the page's axes
                    // trade places.
                    graph.TranslateTransform(page.Width / 2, page.Height / 2);
                    graph.RotateTransform(-90);
                    graph.TranslateTransform(-page.Height / 2, -page.Width / 2);
                        
                    var w = page.Width.Point;
                    var h = page.Height.Point;
                    // In the turned frame the band uses the page height h as its width and starts
                    // at w-80; a 595x842 page gives the box (0,515,842,80).
                    graph.DrawString(txt, font, XBrushes.Black, new XRect(0, w-80, h, 80), XStringFormats.Center);
                }else if((int)page.Rotation == 270)
                {
                    // Rotation 270 uses the same box as 90 but turns the frame by +90.
                    graph.TranslateTransform(page.Width / 2, page.Height / 2);
                    graph.RotateTransform(90);
                    graph.TranslateTransform(-page.Height / 2, -page.Width / 2);
                    var w = page.Width.Point;
                    var h = page.Height.Point;
                    graph.DrawString(txt, font, XBrushes.Black, new XRect(0, w-80, h, 80), XStringFormats.Center);
                }
                else
                {
                    // Any other Rotation, including 0, draws in plain page coordinates: a
                    // full-width band 80 points tall at the bottom with the text centred, e.g.
                    // (0,762,595,80) on a 595x842 page.
                    graph.DrawString(txt, font, XBrushes.Black, new XRect(0, page.Height.Point - 80, page.Width.Point, 80), XStringFormats.Center);
                }
                // Disposing the XGraphics ends drawing on this page before the next page is
                // handled.
                graph.Dispose();
            }

            pdf.Save(dstFilePath);
            
        }

        /// <summary>
        /// Stamps page labels in place into an already open document; LoadXml calls this after the
        /// merge. The first skipPages pages get nothing; the rest are numbered from 1, and the
        /// total leaves out the skipped pages. The template may hold ${pageNo} and ${TotalPage};
        /// all other text is kept as written.
        /// </summary>
        public static void WritePageNo(PdfDocument pdf, string pageTemplate,int skipPages=0)
        {

            XPdfFontOptions font_encoding = new XPdfFontOptions(PdfFontEncoding.Unicode);
            //设置字体
            var simhei_ttf = Path.Combine(AppContext.BaseDirectory, "fonts", "simhei.ttf");
            XFont font = null;
            if (System.IO.File.Exists(simhei_ttf))
            {
                font = new XFont("Hans", 12, XFontStyleEx.Regular, font_encoding);
            }
            else
            {
                font = new XFont("黑体", 12, XFontStyleEx.Regular, font_encoding);
            }
            // If skipPages is at least PageCount, the loop body never runs and no page is
            // labelled.
            for(var i = skipPages; i < pdf.PageCount; i++)
            {
                var page = pdf.Pages[i];
                // With 10 pages, skipPages 2 and the template "Page ${pageNo}/${TotalPage}", index
                // 2 gets "Page 1/8" and index 9 gets "Page 8/8".
                var txt = pageTemplate.Replace("${pageNo}", string.Format("{0}", i -skipPages + 1)).Replace("${TotalPage}", string.Format("{0}", pdf.PageCount-skipPages));
                // Append adds the label after the page's existing content, so it is drawn over it.
                XGraphics graph = XGraphics.FromPdfPage(page,XGraphicsPdfPageOptions.Append);
                // 将原点设置到页面中心
                if ((int)page.Rotation == 180)
                {
                    // Uses the same rotation handling and 80-point bottom band as the file-based
                    // WritePageNo, but with a 12-point font instead of 14.
                    graph.TranslateTransform(page.Width / 2, page.Height / 2);
                    graph.RotateTransform(180);
                    graph.TranslateTransform(-page.Width / 2, -page.Height / 2);
                    graph.DrawString(txt, font, XBrushes.Black, new XRect(0, page.Height.Point - 80, page.Width.Point, 80), XStringFormats.Center);
                }
                else if ((int)page.Rotation == 90)
                {
                    graph.TranslateTransform(page.Width / 2, page.Height / 2);
                    graph.RotateTransform(-90);
                    graph.TranslateTransform(-page.Height / 2, -page.Width / 2);

                    var w = page.Width.Point;
                    var h = page.Height.Point;
                    graph.DrawString(txt, font, XBrushes.Black, new XRect(0, w - 80, h, 80), XStringFormats.Center);
                }
                else if ((int)page.Rotation == 270)
                {
                    graph.TranslateTransform(page.Width / 2, page.Height / 2);
                    graph.RotateTransform(90);
                    graph.TranslateTransform(-page.Height / 2, -page.Width / 2);
                    var w = page.Width.Point;
                    var h = page.Height.Point;
                    graph.DrawString(txt, font, XBrushes.Black, new XRect(0, w - 80, h, 80), XStringFormats.Center);
                }
                else
                {
                    graph.DrawString(txt, font, XBrushes.Black, new XRect(0, page.Height.Point - 80, page.Width.Point, 80), XStringFormats.Center);
                }
                graph.Dispose();

            }
        }

        /// <summary>
        /// Opens srcFilePath and draws a two-line translucent red watermark on every page, tilted
        /// along the page diagonal. It then adds fixed outline entries and metadata and saves to
        /// dstFilePath. The first line is a fixed label plus the current local time, and the second
        /// is a new GUID.
        /// </summary>
        public static void PdfWaterMark(string srcFilePath,string dstFilePath)
        {
            var pdf = PdfReader.Open(srcFilePath);
            XPdfFontOptions font_encoding = new XPdfFontOptions(PdfFontEncoding.Unicode);
            //设置字体
            var simhei_ttf = Path.Combine(AppContext.BaseDirectory, "fonts", "simhei.ttf");
            XFont font = null;
            if (System.IO.File.Exists(simhei_ttf))
            {
                font = new XFont("Hans", 25, XFontStyleEx.Regular, font_encoding);
            }
            else
            {
                font = new XFont("黑体", 25, XFontStyleEx.Regular, font_encoding);
            }
            // The GUID and the timestamp text are built once, outside the page loop, so every page
            // shows the same two lines.
            var uuid = Guid.NewGuid().ToString();
            var wtext = "示例单位 " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            //在页面中加入水印
            foreach (var page in pdf.Pages)
            {
                XGraphics graph = XGraphics.FromPdfPage(page);
                // The measured sizes are used below to centre each line on the page.
                XSize size = graph.MeasureString(wtext, font);
                XSize uuidSize = graph.MeasureString(uuid, font);
                // 将原点设置到页面中心
                graph.TranslateTransform(page.Width / 2, page.Height / 2);
                // 沿页面对角线方向旋转（角度制）
                graph.RotateTransform(-Math.Atan(page.Height / (double)page.Width) * 180 / Math.PI);
                // Translate, rotate and translate back turn the frame about the page centre, so
                // the positions below stay in page units while the result is tilted. On a 595x842
                // page, atan(842/595) is about 54.7 degrees and is applied as -54.7.
                graph.TranslateTransform(-page.Width / 2, -page.Height / 2);
                XStringFormat format = new XStringFormat();

                format.Alignment = XStringAlignment.Near;    //左对齐
                // With Near alignment on both axes, the XPoint is the text's top-left corner; this
                // is why the positions subtract half the measured size.
                format.LineAlignment = XLineAlignment.Near;
                //回执颜色 透明度(128是半透明)
                XBrush brush = new XSolidBrush(XColor.FromArgb(96, 255, 0, 0));

                // The label sits 16 points above centre and the GUID 16 points below. For a page
                // height of 842 and a measured height of 25, y is 392.5 and 424.5.
                graph.DrawString(wtext, font, brush, new XPoint(
                    (page.Width - size.Width)/2, 
                    (page.Height - size.Height)/2-16), format);
                graph.DrawString(uuid, font, brush, new XPoint(
                        (page.Width - uuidSize.Width)  / 2, 
                        (page.Height - uuidSize.Height)  / 2 + 16), format);
                graph.Dispose();
            }
            // The first entry always points at page index 0, so the document needs at least one
            // page here.
            pdf.Outlines.Add("第一章", pdf.Pages[0]);
            // The second group refers to page indexes 3, 4 and 5, so it is added only when there
            // are more than five pages.
            if (pdf.PageCount > 5)
            {
                var olTwo=pdf.Outlines.Add("第二章", pdf.Pages[3]);
                olTwo.Outlines.Add("2.1", pdf.Pages[4]);
                olTwo.Outlines.Add("2.2", pdf.Pages[5]);
            }
            
            // Prints only the top-level outline titles, comma-separated.
            Console.WriteLine(string.Join(",",pdf.Outlines.Select(x=>x.Title)));
            pdf.Info.Title = "测试文件123";
            pdf.Info.Subject = "测试";
            pdf.Info.Author = "示例单位";
            pdf.Info.Creator = "xy.pdf.util";

            pdf.Save(dstFilePath);
        }
       

        /// <summary>
        /// Draws a translucent light grey watermark (alpha 64 of 255) in a 32-point font on every
        /// page of an open document; LoadXml calls this. waterMark must not be null because its
        /// Length is read; jym may be null or empty.
        /// </summary>
        public static void PdfWaterMark(PdfDocument pdf,string waterMark, string jym)
        {
            XPdfFontOptions font_encoding = new XPdfFontOptions(PdfFontEncoding.Unicode);
            //设置字体
            var simhei_ttf = Path.Combine(AppContext.BaseDirectory, "fonts", "simhei.ttf");
            XFont font = null;
            if (System.IO.File.Exists(simhei_ttf))
            {
                font = new XFont("Hans", 32, XFontStyleEx.Regular, font_encoding);
            }
            else
            {
                font = new XFont("黑体", 32, XFontStyleEx.Regular, font_encoding);
            }

            // The watermark is cut to its first 16 characters and jym to its first 32, which
            // limits how far the lines can spread across the page.
            if(waterMark.Length > 16)
            {
                waterMark = waterMark.Substring(0, 16);
            }
            if(!string.IsNullOrEmpty(jym) && jym.Length > 32)
            {
                jym = jym.Substring(0, 32);
            }
            foreach (var page in pdf.Pages)
            {
                XGraphics graph = XGraphics.FromPdfPage(page);
                XSize size = graph.MeasureString(waterMark, font);
                // 将原点设置到页面中心
                graph.TranslateTransform(page.Width / 2, page.Height / 2);
                // 旋转水印
                graph.RotateTransform(-Math.Atan(page.Height / (double)page.Width) * 120 / Math.PI);
                // The angle is atan(h/w) scaled by 120/π instead of 180/π, so it is two thirds of
                // the diagonal angle in degrees. On a 595x842 page that is about 0.956 × 120/π ≈
                // 36.5, applied as -36.5 about the centre.
                graph.TranslateTransform(-page.Width / 2, -page.Height / 2);
                XStringFormat format = new XStringFormat();

                format.Alignment = XStringAlignment.Near;    //左对齐
                format.LineAlignment = XLineAlignment.Near;
                //回执颜色 透明度(128是半透明)
                XBrush brush = new XSolidBrush(XColor.FromArgb(64,192,192,192));
                // With a jym, two lines are drawn, the watermark 16 points above centre and jym 16
                // points below. Without one, the watermark alone is centred; in both cases the
                // XPoint is the top-left corner of the text.
                if (!string.IsNullOrEmpty(jym))
                {
                    var jymSize = graph.MeasureString(jym, font);
                    graph.DrawString(waterMark, font, brush, new XPoint(page.Width / 2 - size.Width / 2, page.Height / 2 - size.Height / 2 - 16), format);
                    graph.DrawString(jym, font, brush, new XPoint(page.Width / 2 - jymSize.Width / 2, page.Height / 2- jymSize.Height / 2 + 16), format);
                }
                else
                {
                    graph.DrawString(waterMark, font, brush, new XPoint(page.Width / 2 - size.Width / 2, page.Height / 2 - size.Height / 2), format);
                }
                graph.Dispose();
            }
        }

        /// <summary>
        /// Runs one merge job described by an XML string. Root attributes give the output path,
        /// metadata, the owner password (PWD), the page label template (pageNo), the watermark text
        /// with its JYM second line, and skipPages. MergeFiles/filePath lists the sources in order,
        /// and bookmarks/bookmark nests up to four levels. Errors during merging and saving are
        /// printed and swallowed; parsing errors before the try block reach the caller.
        /// </summary>
        public static void LoadXml(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            XmlElement root = xmlDoc.DocumentElement;
            PdfParams pdfparams = new PdfParams();
            // GetAttribute returns an empty string for a missing attribute, so each optional
            // feature below turns on only when its value is non-empty.
            pdfparams.outFile = root.GetAttribute("outFile");
            pdfparams.Producer = root.GetAttribute("Producer");
            pdfparams.Title = root.GetAttribute("Title");
            pdfparams.Author = root.GetAttribute("Author");
            pdfparams.Creator = root.GetAttribute("Creator");
            pdfparams.JYM = root.GetAttribute("JYM");
            pdfparams.PWD = root.GetAttribute("PWD");
            pdfparams.Subject = root.GetAttribute("Subject");
            pdfparams.pageNo= root.GetAttribute("pageNo");
            pdfparams.waterMark = root.GetAttribute("waterMark");
            var skipPagesAttr = root.GetAttribute("skipPages");
            // A missing skipPages means 0; a non-numeric value makes int.Parse throw here, before
            // any file is opened.
            pdfparams.skipPages = int.Parse(string.IsNullOrEmpty(skipPagesAttr) ? "0" : skipPagesAttr);

            pdfparams.MergeFiles = new List<MergeFile>();
            XmlNode mergeFilesNode = root.SelectSingleNode("MergeFiles");
            List<BookMark> bookMarks = new List<BookMark>();
            // Without a MergeFiles element the job stops after this message and nothing is
            // written.
            if (mergeFilesNode == null)
            {
                Console.WriteLine("No MergeFiles node found in XML.");
                return;
            }
            // Each filePath element's text is one source path. pageCount starts at 0 and is filled
            // in during the merge; getPageCount relies on that.
            foreach (XmlNode file in mergeFilesNode.SelectNodes("filePath"))
            {
                pdfparams.MergeFiles.Add(new MergeFile
                {
                    filePath = file.InnerText,
                    pageCount = 0
                });
            }

            XmlNode bookmarksNode = root.SelectSingleNode("bookmarks");
            if (bookmarksNode != null)
            {
                foreach (XmlNode bookmark in bookmarksNode.SelectNodes("bookmark"))
                {
                   
                    // name is required, because reading .Value of a missing attribute throws.
                    // pageNo is a 0-based index into the merged document and defaults to 0.
                    // ExtractFile, when present, ties the bookmark to a merged file by exact path.
                    BookMark bm = new BookMark
                    {
                        name = bookmark.Attributes["name"].Value,
                        ExtractFile = bookmark.Attributes["ExtractFile"]!=null?bookmark.Attributes["ExtractFile"].Value:null,
                        pageNo = int.Parse(bookmark.Attributes["pageNo"] != null ? bookmark.Attributes["pageNo"].Value : "0")
                    };
                    // Three nested loops read the tree, so bookmark elements below the fourth
                    // level are ignored. HasChildNodes is also true for text content, which then
                    // yields an empty child list.
                    if (bookmark.HasChildNodes)
                    {
                        bm.child = new List<BookMark>();
                        foreach(XmlNode childBookMark1 in bookmark.SelectNodes("bookmark"))
                        {
                            BookMark childBookMark1BM = new BookMark
                            {
                                name = childBookMark1.Attributes["name"].Value,
                                ExtractFile = childBookMark1.Attributes["ExtractFile"] != null ? childBookMark1.Attributes["ExtractFile"].Value : null,
                                pageNo = int.Parse(childBookMark1.Attributes["pageNo"] != null ? childBookMark1.Attributes["pageNo"].Value : "0")
                            };
                            bm.child.Add(childBookMark1BM);
                            if(childBookMark1.HasChildNodes)
                            {
                                childBookMark1BM.child = new List<BookMark>();
                                foreach(XmlNode childBookMark2 in childBookMark1.SelectNodes("bookmark"))
                                {
                                    BookMark childBookMark2BM =new BookMark
                                    {
                                        name = childBookMark2.Attributes["name"].Value,
                                        ExtractFile = childBookMark2.Attributes["ExtractFile"] != null ? childBookMark2.Attributes["ExtractFile"].Value : null,
                                        pageNo = int.Parse(childBookMark2.Attributes["pageNo"] != null ? childBookMark2.Attributes["pageNo"].Value : "0")
                                    };
                                    childBookMark1BM.child.Add(childBookMark2BM);

                                    if(childBookMark2.HasChildNodes)
                                    {
                                        childBookMark2BM.child = new List<BookMark>();
                                        foreach(XmlNode childBookMark3 in childBookMark2.SelectNodes("bookmark"))
                                        {
                                            BookMark childBookMark3BM = new BookMark
                                            {
                                                name = childBookMark3.Attributes["name"].Value,
                                                ExtractFile = childBookMark3.Attributes["ExtractFile"] != null ? childBookMark3.Attributes["ExtractFile"].Value : null,
                                                pageNo = int.Parse(childBookMark3.Attributes["pageNo"] != null ? childBookMark3.Attributes["pageNo"].Value : "0")
                                            };
                                            childBookMark2BM.child.Add(childBookMark3BM);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    bookMarks.Add(bm);
                }
            }
           
            // beginPage holds the merged-document index of the current file's first page; after
            // the loop it equals the total page count.
            int beginPage = 0;
            try
            {
                using (var outputDocument = new PdfDocument())
                {
                    foreach (var file in pdfparams.MergeFiles)
                    {
                        Console.WriteLine( "Merging file: " + file.filePath + "...");

                        // Open the file to import.
                        using (FileStream fs = System.IO.File.OpenRead(file.filePath))
                        {
                            PdfDocument inputDocument = null;
                            string tmpPdfFile = null;
                            try
                            {
                                inputDocument = PdfReader.Open(fs, PdfDocumentOpenMode.Import);
                                file.pageCount = inputDocument.PageCount;

                                for (int pageNo = 0; pageNo < inputDocument.PageCount; pageNo++)
                                {
                                    outputDocument.AddPage(inputDocument.Pages[pageNo]);
                                }
                                
                            }catch(Exception ex)
                            {
                                // If PDFsharp cannot read the file, it is rewritten through iText
                                // into a temp file and that copy is imported instead. If this
                                // second attempt throws as well, the outer catch ends the whole
                                // job.
                                Console.WriteLine("Failed to open PDF file " + file.filePath + ": " + ex.Message);
                                if (inputDocument != null)
                                {
                                    inputDocument.Close();
                                }
                                // GetTempFileName creates an empty file, and its path is used as
                                // the iText output.
                                tmpPdfFile=System.IO.Path.GetTempFileName();
                                PdfIText.SaveAsPdf(file.filePath, tmpPdfFile);
                                Console.WriteLine("Saveas:"+file.filePath+"-"+tmpPdfFile );
                                inputDocument = PdfReader.Open(tmpPdfFile, PdfDocumentOpenMode.Import);
                                file.pageCount = inputDocument.PageCount;

                                for (int pageNo = 0; pageNo < inputDocument.PageCount; pageNo++)
                                {
                                    outputDocument.AddPage(inputDocument.Pages[pageNo]);
                                }
                             
                            }

                            // If any bookmark in the four-level tree names this file as its
                            // ExtractFile, the source's own outlines are copied under it. This has
                            // to happen before inputDocument is closed below.
                            var fileBookMark = getBookMarkByExtractFile(bookMarks, file.filePath);
                            if (fileBookMark != null)
                            {
                                 
                                if (fileBookMark.child == null)
                                {
                                    fileBookMark.child = new List<BookMark>();
                                }
                                // Only top-level outlines that have a destination page are added,
                                // but their children are still gathered into bm.child even when bm
                                // itself is not added.
                                foreach (PdfOutline item in inputDocument.Outlines)
                                {
                                   
                                    var bm = new BookMark
                                    {
                                        name = item.Title,
                                        pageNo = 0
                                    };

                                    if (item.DestinationPage != null)
                                    {

                                        // The destination is found by comparing it with each
                                        // source page, then shifted by beginPage. A file starting
                                        // at index 8 with an outline on its third page gives 10;
                                        // if no page matches, the index stays 0.
                                        int pageNo = 0;
                                        for (int i = 0; i < inputDocument.PageCount; i++)
                                        {
                                            if (item.DestinationPage == inputDocument.Pages[i])
                                            {
                                                pageNo = beginPage + i;
                                                break;
                                            }
                                        }
                                        bm.pageNo = pageNo;
                                        fileBookMark.child.Add(bm);
                                    }

                                    if (item.HasChildren)
                                    {
                                        // Only one nested level of source outlines is copied;
                                        // deeper entries in the source are not carried over.
                                        bm.child = new List<BookMark>();
                                        foreach (PdfOutline item1 in item.Outlines)
                                        {

                                            if (item1.DestinationPage != null)
                                            {

                                                int pageNo = 0;
                                                for (int i = 0; i < inputDocument.PageCount; i++)
                                                {
                                                    if (item1.DestinationPage == inputDocument.Pages[i])
                                                    {
                                                        pageNo = beginPage + i;
                                                        break;
                                                    }
                                                }
                                                bm.child.Add(new BookMark { name = item1.Title, pageNo = pageNo });
                                            }
                                        }
                                    }
                                }
                            }
                            // Advances the start index by this file's page count, which whichever
                            // open attempt succeeded has set.
                            beginPage = beginPage + file.pageCount;
                            if(inputDocument != null)
                            {
                                inputDocument.Close();
                            }
                            // The temp file exists only when the iText fallback ran; it is removed
                            // once its pages are in outputDocument.
                            if(!string.IsNullOrEmpty(tmpPdfFile))
                            {
                                System.IO.File.Delete(tmpPdfFile);
                            }
                        }
                    }
                    // add page no 
                    if (!string.IsNullOrEmpty(pdfparams.pageNo))
                    {
                        Console.WriteLine(string.Format("Adding page numbers with template: {0} and skip pages: {1}", pdfparams.pageNo, pdfparams.skipPages));
                        // Page labels are stamped first and the watermark second, both on the
                        // merged pages before bookmarks and saving.
                        DocFunc.WritePageNo(outputDocument, pdfparams.pageNo, pdfparams.skipPages);
                    }

                    // add watermark
                    if (!string.IsNullOrEmpty(pdfparams.waterMark))
                    {
                        Console.WriteLine("Adding watermark: " + pdfparams.waterMark + " with JYM: " + pdfparams.JYM);
                        DocFunc.PdfWaterMark(outputDocument, pdfparams.waterMark, pdfparams.JYM);
                    }
                    // add bookmark

                    if (bookMarks.Count > 0)
                    {
                        Console.WriteLine("Adding bookmarks....");
                        // A bookmark with ExtractFile and pageNo 0 is pointed at the first page of
                        // that file. With files of 3, 5 and 2 pages, naming the third file gives
                        // index 8. An unknown file gives -1, and a page past the end triggers a
                        // warning; either way the bookmark and all its children are skipped.
                        foreach (var bm in bookMarks)
                        {
                           
                            if(!string.IsNullOrEmpty(bm.ExtractFile) && bm.pageNo == 0)
                            {
                                bm.pageNo = getPageCount(pdfparams.MergeFiles, bm.ExtractFile);

                            }
                            if(bm.pageNo>=0)
                            {

                                if (bm.pageNo >= outputDocument.PageCount)
                                {
                                    Console.WriteLine(string.Format("Warning: BookMark '{0}' pageNo {1} exceeds total pages {2}. Skipping bookmark.", bm.name, bm.pageNo, outputDocument.PageCount));
                                    continue;
                                }
                                // l1, l2 and l3 are the outline nodes each deeper level is added
                                // under. The same resolve, check and add steps repeat down to the
                                // fourth level, so entries imported under a fourth-level bookmark
                                // are not written.
                                var l1 = outputDocument.Outlines.Add(bm.name, outputDocument.Pages[bm.pageNo]);
                                if (bm.child != null && bm.child.Count > 0)
                                {
                                    foreach (var childBM in bm.child)
                                    {
                                        if (!string.IsNullOrEmpty(childBM.ExtractFile) && childBM.pageNo == 0)
                                        {
                                            childBM.pageNo = getPageCount(pdfparams.MergeFiles, childBM.ExtractFile);
                                        }
                                        if (childBM.pageNo >= 0)
                                        {
                                            if (childBM.pageNo >= outputDocument.PageCount)
                                            {
                                                Console.WriteLine(string.Format("Warning: BookMark '{0}' pageNo {1} exceeds total pages {2}. Skipping bookmark.", childBM.name, childBM.pageNo, outputDocument.PageCount));
                                                continue;
                                            }
                                            var l2 = l1.Outlines.Add(childBM.name, outputDocument.Pages[childBM.pageNo]);
                                            if (childBM.child != null && childBM.child.Count > 0)

                                            {
                                                foreach (var grandChildBM in childBM.child)
                                                {
                                                    if (!string.IsNullOrEmpty(grandChildBM.ExtractFile) && grandChildBM.pageNo == 0)
                                                    {
                                                        grandChildBM.pageNo = getPageCount(pdfparams.MergeFiles, grandChildBM.ExtractFile);
                                                    }
                                                    if (grandChildBM.pageNo >= 0)
                                                    {
                                                        if (grandChildBM.pageNo >= outputDocument.PageCount)
                                                        {
                                                            Console.WriteLine(string.Format("Warning: BookMark '{0}' pageNo {1} exceeds total pages {2}. Skipping bookmark.", grandChildBM.name, grandChildBM.pageNo, outputDocument.PageCount));
                                                            continue;
                                                        }

                                                        var l3 = l2.Outlines.Add(grandChildBM.name, outputDocument.Pages[grandChildBM.pageNo]);
                                                        if (grandChildBM.child != null && grandChildBM.child.Count > 0)
                                                        {
                                                            foreach (var greatGrandChildBM in grandChildBM.child)
                                                            {
                                                                if (!string.IsNullOrEmpty(greatGrandChildBM.ExtractFile) && greatGrandChildBM.pageNo == 0)
                                                                {
                                                                    greatGrandChildBM.pageNo = getPageCount(pdfparams.MergeFiles, greatGrandChildBM.ExtractFile);
                                                                }
                                                                if (greatGrandChildBM.pageNo >= 0)
                                                                {
                                                                    if (greatGrandChildBM.pageNo >= outputDocument.PageCount)
                                                                    {
                                                                        Console.WriteLine(string.Format("Warning: BookMark '{0}' pageNo {1} exceeds total pages {2}. Skipping bookmark.", greatGrandChildBM.name, greatGrandChildBM.pageNo, outputDocument.PageCount));
                                                                        continue;
                                                                    }
                                                                    l3.Outlines.Add(greatGrandChildBM.name, outputDocument.Pages[greatGrandChildBM.pageNo]);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                           
                        }
                    }

                    // The metadata fields are assigned even when their attributes were absent, in
                    // which case they get empty strings.
                    outputDocument.Info.Title = pdfparams.Title;
                    outputDocument.Info.Author = pdfparams.Author;
                    outputDocument.Info.Subject = pdfparams.Subject;
                    outputDocument.Info.Creator = pdfparams.Creator;

                    // add security
                    if (!string.IsNullOrEmpty(pdfparams.PWD))
                    {
                        Console.WriteLine("Setting PDF security with owner password.");
                        // Only an owner password is set, so the file opens without a password; of
                        // the listed permissions, only modifying the document is withheld.
                        var setting = outputDocument.SecuritySettings;
                        setting.OwnerPassword = pdfparams.PWD;
                        setting.PermitAnnotations = true;
                        setting.PermitAssembleDocument = true;
                        setting.PermitExtractContent = true;
                        setting.PermitFormsFill = true;
                        setting.PermitFullQualityPrint = true;
                        setting.PermitModifyDocument = false;
                        setting.PermitPrint = true;
                    }
                    // save file
                    if (!string.IsNullOrEmpty(pdfparams.outFile))
                    {
                        Console.WriteLine("Saving merged PDF to: " + pdfparams.outFile);
                        // An empty outFile skips saving, but the summary line below is still
                        // printed.
                        outputDocument.Save(pdfparams.outFile);
                    }
                }
                // Here beginPage is the total number of merged pages.
                Console.WriteLine(string.Format("Merged {0} files with {1} pages into {2}.", pdfparams.MergeFiles.Count, beginPage, pdfparams.outFile));
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Failed to write output file: {0}.", ex));
            }
        }


        /// <summary>
        /// Reopens a PDF with PDFsharp in its default mode and saves it under a new path.
        /// </summary>
        public static void SaveAsPdf(string srcFilePath, string dstFilePath)
        {

            var pdf = PdfReader.Open(srcFilePath);
            pdf.Save(dstFilePath);
        }

        /// <summary>
        /// Returns the 0-based merged index of the first page of the file whose path equals
        /// ExtractFile exactly, found by summing the pageCount of every file listed before it. For
        /// example, A with 3 pages and B with 5 give 8 for a third file. A path listed twice
        /// resolves to its first entry; no match returns -1. The counts are meaningful only after
        /// LoadXml's merge loop.
        /// </summary>
        public static int getPageCount(List<MergeFile> pFiles, string ExtractFile)
        {
            bool found = false;
            int pageNo = 0;
            foreach(var file in pFiles)
            {
                if(file.filePath == ExtractFile)
                {
                    found = true;
                    break;
                }
                pageNo += file.pageCount;
            }
            if(!found)
            {
                return -1; 
            }
            return pageNo;
        }
        /// <summary>
        /// Searches the bookmark tree depth-first, parent before children, down to four levels, and
        /// returns the first bookmark whose ExtractFile equals the path exactly, or null. The
        /// result is a node of the same tree, so LoadXml's additions to its child list change the
        /// outlines written later.
        /// </summary>
        public static BookMark getBookMarkByExtractFile(List<BookMark> rootBookMarks, string ExtractFile)
        {
            foreach(var bm in rootBookMarks)
            {
                if(bm.ExtractFile == ExtractFile)
                {
                    return bm;
                }

                if(bm.child != null && bm.child.Count > 0)
                {
                    foreach(var c1 in bm.child)
                    {
                        if(c1.ExtractFile == ExtractFile)
                        {
                            return c1;
                        }

                        if(c1.child!=null && c1.child.Count >0)
                        {
                            foreach (var c2 in c1.child)
                            {
                                if (c2.ExtractFile == ExtractFile)
                                {
                                    return c2;
                                }
                                if(c2.child!=null && c2.child.Count > 0)
                                {
                                    foreach(var c3 in c2.child)
                                    {
                                        if (c3.ExtractFile == ExtractFile)
                                        {
                                            return c3;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Prints the document title and each top-level outline title. For outlines with a
        /// destination page, it also prints the child titles joined by '|' and the 0-based index of
        /// that page, found by walking the pages. Nothing is returned or saved.
        /// </summary>
        public static void getBookMark(string pdfFilePath)
        {
            PdfDocument document = PdfReader.Open(pdfFilePath);
            Console.WriteLine(document.Info.Title );
            foreach (PdfOutline item in document.Outlines)
            {
                Console.WriteLine(item.Title );
                if (item.DestinationPage != null)
                {
                    int pageNo = 0;
                    if(item.HasChildren)
                    {
                        Console.WriteLine( string.Join("|", item.Outlines.Select(x => x.Title)));
                    }
                    foreach (PdfPage page in document.Pages)
                    {
                        if (item.DestinationPage == page)
                        {
                            Console.WriteLine(string.Format("Page No: {0}", pageNo));
                            break;
                        }
                        pageNo++;
                    }
                }
            }
        }
    }
}

/*
 * Console entry point that sets PDFsharp font handling. It then reads the XML job file named by
 * the first argument as UTF-8 and runs it through DocFunc.LoadXml, printing start and finish
 * times.
 */
using System;
using System.IO;
using System.Text;
using PdfSharp.Fonts;
using xy.pdf.util;
namespace xy.mergepdf
{
    internal class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Start PDFsharp");
            // These font settings are global and are set before LoadXml runs, so every XFont
            // created later goes through them.
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            GlobalFontSettings.FontResolver = new XyFontResolver();

            
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: xy.pdf.util.exe ***.xml");
                return;
            }
            Console.WriteLine("Load xmlFile: " + args[0] + "@" + DateTime.Now.ToLongTimeString());
            DocFunc.LoadXml(File.ReadAllText(args[0], Encoding.UTF8));
            Console.WriteLine("Finished@" + DateTime.Now.ToLongTimeString());
        }
    }
}

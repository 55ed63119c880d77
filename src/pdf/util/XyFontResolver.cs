using PdfSharp.Fonts;
using System;
using System.IO;

namespace xy.pdf.util
{
    /// <summary>
    /// Serves the face "Hans" from fonts/simhei.ttf beside the program; any other face is left to PDFsharp.
    /// </summary>
    public class XyFontResolver : IFontResolver
    {
        private const string FaceName = "Hans";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return familyName == FaceName ? new FontResolverInfo(FaceName) : null;
        }

        public byte[] GetFont(string faceName)
        {
            return faceName == FaceName
                ? File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "fonts", "simhei.ttf"))
                : null;
        }
    }
}

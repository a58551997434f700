// Stand-in for Syncfusion's DocIORenderer and Pdf: a document's text (a Word document's or a text's) laid out on PDF pages
// by SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace Syncfusion.Pdf
{
    public sealed class PdfDocument
    {
        readonly IReadOnlyList<string> lines;

        internal PdfDocument(IReadOnlyList<string> lines) { this.lines = lines; }

        /// <summary>Writes A4 pages of 12-point lines.</summary>
        public void Save(Stream stream)
        {
            using (var document = SKDocument.CreatePdf(stream))
            using (var paint = new SKPaint { TextSize = 12, IsAntialias = true })
            {
                const float width = 595, height = 842, margin = 56, lineHeight = 16;
                SKCanvas page = null;
                float y = height;
                foreach (var line in lines)
                {
                    if (y + lineHeight > height - margin)
                    {
                        if (page != null) document.EndPage();
                        page = document.BeginPage(width, height);
                        y = margin;
                    }
                    y += lineHeight;
                    page.DrawText(line, margin, y, paint);
                }
                if (page != null) document.EndPage();
                document.Close();
            }
        }

        public void Close() { }
    }
}

namespace Syncfusion.DocIORenderer
{
    public sealed class DocIORenderer : IDisposable
    {
        /// <summary>Reads the document's paragraphs (a Word document's, else the lines of a text) from the start of the stream.</summary>
        public Syncfusion.Pdf.PdfDocument ConvertToPDF(Stream stream)
        {
            if (Syncfusion.UI.Xaml.RichTextBoxAdv.WordFile.IsWord(stream))
                return new Syncfusion.Pdf.PdfDocument(Syncfusion.UI.Xaml.RichTextBoxAdv.WordFile.Read(stream).Select(p => p.Text).ToList());
            var lines = new List<string>();
            var reader = new StreamReader(stream);
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine()) lines.Add(line);
            return new Syncfusion.Pdf.PdfDocument(lines);
        }

        public void Dispose() { }
    }
}

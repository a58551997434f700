// Stand-in for Syncfusion's Word format (DocIO): a document's paragraphs written to and read from a Word (.docx) package by
// DocumentFormat.OpenXml, one Word paragraph per paragraph and one run per span with its character format.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.UI.Xaml.RichTextBoxAdv
{
    static class WordFile
    {
        /// <summary>Whether the stream, from its start, holds a Word package (a zip file) rather than text.</summary>
        internal static bool IsWord(Stream stream)
        {
            stream.Position = 0;
            bool zip = stream.ReadByte() == 'P' && stream.ReadByte() == 'K';
            stream.Position = 0;
            return zip;
        }

        /// <summary>Writes the paragraphs as a Word document over the stream from its current place; the stream ends with it.</summary>
        internal static void Write(IEnumerable<ParagraphAdv> paragraphs, Stream stream)
        {
            var package = new MemoryStream();
            // Writing keeps the same narrow set: each paragraph keeps only its alignment and each
            // span becomes one run with only bold, italic, underline, color and size, unlike
            // Syncfusion's own Word export, which writes the rest of the formatting.
            using (var word = WordprocessingDocument.Create(package, WordprocessingDocumentType.Document))
                word.AddMainDocumentPart().Document = new W.Document(new W.Body(paragraphs.Select(p => new W.Paragraph(
                    new OpenXmlElement[] { new W.ParagraphProperties(new W.Justification { Val = Justification(p.ParagraphFormat.TextAlignment) }) }.Concat(
                    p.Inlines.Select(span => new W.Run(Properties(span.CharacterFormat), new W.Text(span.Text) { Space = SpaceProcessingModeValues.Preserve })))))));
            package.WriteTo(stream);
            if (stream.CanSeek) stream.SetLength(stream.Position);
            stream.Flush();
        }

        /// <summary>The paragraphs of the Word document the stream holds.</summary>
        internal static List<ParagraphAdv> Read(Stream stream)
        {
            using (var word = WordprocessingDocument.Open(stream, false))
                return word.MainDocumentPart.Document.Body.Descendants<W.Paragraph>().Select(p =>
                {
                    var paragraph = new ParagraphAdv();
                    var alignment = p.ParagraphProperties?.Justification?.Val?.Value;
                    paragraph.ParagraphFormat.TextAlignment = alignment == W.JustificationValues.Center ? Windows.UI.Xaml.TextAlignment.Center
                        : alignment == W.JustificationValues.Right ? Windows.UI.Xaml.TextAlignment.Right
                        : alignment == W.JustificationValues.Both ? Windows.UI.Xaml.TextAlignment.Justify : Windows.UI.Xaml.TextAlignment.Left;
                    foreach (var run in p.Descendants<W.Run>().Where(r => r.InnerText.Length > 0))
                    {
                        var span = new SpanAdv { Text = run.InnerText };
                        var properties = run.RunProperties;
                        span.CharacterFormat.Bold = On(properties?.Bold);
                        span.CharacterFormat.Italic = On(properties?.Italic);
                        var underline = properties?.Underline?.Val?.Value;
                        span.CharacterFormat.Underline = underline != null && underline != W.UnderlineValues.None ? Underline.Single : Underline.None;
                        if (double.TryParse(properties?.FontSize?.Val?.Value, out var halfPoints)) span.CharacterFormat.FontSize = halfPoints / 2;
                        var color = properties?.Color?.Val?.Value;
                        if (color?.Length == 6)
                            span.CharacterFormat.FontColor = Windows.UI.Color.FromArgb(255, System.Convert.ToByte(color.Substring(0, 2), 16), System.Convert.ToByte(color.Substring(2, 2), 16), System.Convert.ToByte(color.Substring(4, 2), 16));
                        paragraph.Inlines.Add(span);
                    }
                    return paragraph;
                }).ToList();
        }

        static bool On(W.OnOffType value) => value != null && (value.Val == null || value.Val.Value);

        static W.JustificationValues Justification(Windows.UI.Xaml.TextAlignment alignment) =>
            alignment == Windows.UI.Xaml.TextAlignment.Center ? W.JustificationValues.Center
            : alignment == Windows.UI.Xaml.TextAlignment.Right ? W.JustificationValues.Right
            : alignment == Windows.UI.Xaml.TextAlignment.Justify ? W.JustificationValues.Both : W.JustificationValues.Left;

        static W.RunProperties Properties(CharacterFormat format)
        {
            var properties = new W.RunProperties();
            if (format.Bold) properties.Append(new W.Bold());
            if (format.Italic) properties.Append(new W.Italic());
            if (format.FontColor.A != 0) properties.Append(new W.Color { Val = $"{format.FontColor.R:X2}{format.FontColor.G:X2}{format.FontColor.B:X2}" });
            properties.Append(new W.FontSize { Val = ((int)(format.FontSize * 2)).ToString() });
            if (format.Underline == Underline.Single) properties.Append(new W.Underline { Val = W.UnderlineValues.Single });
            return properties;
        }
    }
}

using System;
using System.Linq;
using Syncfusion.UI.Xaml.RichTextBoxAdv;
using Windows.UI.Xaml.Controls;

namespace Matrix.UWP.CustomControls
{
    /// <summary>
    /// The document editor of the DDocs control: the rich text box with its whole text, the text read aloud (one line per
    /// paragraph) and its scroll position.
    /// </summary>
    public class SfRichTextBoxAdvExtension : SfRichTextBoxAdv
    {
        public string Text => string.Join("\r", Paragraphs);

        public string ReadableText => string.Join(Environment.NewLine, Paragraphs);

        public double VScrollValue { get; set; }
        public double HScrollValue { get; set; }
        public double VScrollMaxValue { get; set; }
        public double HScrollMaxvalue { get; set; }

        System.Collections.Generic.IEnumerable<string> Paragraphs =>
            Document.Sections.SelectMany(s => s.Blocks).OfType<ParagraphAdv>().Select(p => string.Concat(p.Inlines.Select(i => i.Text)));

        /// <summary>Scrolls by the offset, within the scrollable range.</summary>
        public void DoVerticalScroll(double offset) => VScrollValue = Math.Max(0, Math.Min(VScrollMaxValue, VScrollValue + offset));
    }

    /// <summary>The control that hosts the document editor.</summary>
    public sealed class SfRichTextBoxAdvExtensionControl : UserControl
    {
        public SfRichTextBoxAdvExtensionControl() { Content = Rtb; }

        public SfRichTextBoxAdvExtension Rtb { get; } = new SfRichTextBoxAdvExtension();
    }
}

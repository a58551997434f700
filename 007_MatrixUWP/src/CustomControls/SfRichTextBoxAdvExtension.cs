using System;
using System.Globalization;
using System.Linq;
using Syncfusion.UI.Xaml.RichTextBoxAdv;
using Windows.UI.Xaml.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;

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

    /// <summary>The selection's font colour as a Forms colour.</summary>
    public class FontColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Windows.UI.Color c ? Color.FromRgba(c.R, c.G, c.B, c.A) : Color.Default;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Color c ? c.ToWindowsColor() : default(Windows.UI.Color);
    }

    /// <summary>The selection's font size as text.</summary>
    public class FontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is double size ? size.ToString("0.#", culture) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            double.TryParse(value as string, NumberStyles.Float, culture, out var size) ? size : 0d;
    }
}

// Stand-in for Syncfusion's SfRichTextBoxAdv (UWP): a document of paragraphs with one selection; positions are
// "section;paragraph;offset" indexes. A Word file is read and a .docx file or Docx stream written as a Word document
// (WordFile.cs); other files as text. Character formatting is kept per span of text, alignment per paragraph; an edit
// changes only the paragraphs it reaches, and text typed takes the character format at the caret.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Syncfusion.UI.Xaml.RichTextBoxAdv
{
    public enum LayoutType { Pages, Continuous, Block }
    public enum LostFocusBehavior { None, ShowSelection, ShowCaret }
    public enum TextWrapping { Wrap, NoWrap }
    public enum FindOptions { None, CaseSensitive, WholeWord, CaseSensitiveWholeWord }
    public enum FormatType { Docx, Doc, Rtf, Txt, Html }
    public enum BreakType { NewLine, PageBreak }
    public enum Underline { None, Single }

    public class BaseNode : Windows.UI.Xaml.DependencyObject { }
    public class Node : BaseNode { }
    public class CompositeNode : Node { }
    public class NodeCollection : ObservableCollection<Node> { }

    public sealed class CharacterFormat
    {
        public double FontSize { get; set; } = 11;
        public Color FontColor { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public Underline Underline { get; set; }

        internal CharacterFormat Clone() => (CharacterFormat)MemberwiseClone();
        internal bool Matches(CharacterFormat other) => FontSize == other.FontSize && FontColor.Equals(other.FontColor) && Bold == other.Bold && Italic == other.Italic && Underline == other.Underline;
    }

    public sealed class ParagraphFormat
    {
        public Windows.UI.Xaml.TextAlignment TextAlignment { get; set; } = Windows.UI.Xaml.TextAlignment.Left;
    }

    public sealed class SpanAdv : Node
    {
        public string Text { get; set; } = "";
        public CharacterFormat CharacterFormat { get; internal set; } = new CharacterFormat();
    }

    public class BlockAdv : CompositeNode { }

    public sealed class ParagraphAdv : BlockAdv
    {
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();
        public List<SpanAdv> Inlines { get; } = new List<SpanAdv>();
        internal string Text
        {
            get => string.Concat(Inlines.Select(i => i.Text));
            set
            {
                Inlines.Clear();
                if (value.Length > 0) Inlines.Add(new SpanAdv { Text = value });
            }
        }

        /// <summary>The format of the paragraph's mark, which text typed into the paragraph while it is empty takes.</summary>
        internal CharacterFormat Mark { get; set; } = new CharacterFormat();

        /// <summary>The format of the character before the offset (at the start, of the first one; the mark's where there is none).</summary>
        internal CharacterFormat FormatAt(int offset)
        {
            int end = 0;
            foreach (var span in Inlines)
                if (offset <= (end += span.Text.Length)) return span.CharacterFormat;
            return Inlines.LastOrDefault()?.CharacterFormat ?? Mark;
        }

        /// <summary>Takes the text after the offset out of the paragraph, as its spans.</summary>
        internal List<SpanAdv> Cut(int offset)
        {
            var tail = new List<SpanAdv>();
            int start = 0;
            foreach (var span in Inlines.ToList())
            {
                int length = span.Text.Length;
                if (start >= offset) { tail.Add(span); Inlines.Remove(span); }
                else if (start + length > offset)
                {
                    tail.Add(new SpanAdv { Text = span.Text.Substring(offset - start), CharacterFormat = span.CharacterFormat.Clone() });
                    span.Text = span.Text.Substring(0, offset - start);
                }
                start += length;
            }
            return tail;
        }

        /// <summary>Adds the text at the paragraph's end in the format, to its last span where that has the same format.</summary>
        internal void Append(string text, CharacterFormat format)
        {
            if (text.Length == 0) return;
            var last = Inlines.LastOrDefault();
            if (last != null && last.CharacterFormat.Matches(format)) last.Text += text;
            else Inlines.Add(new SpanAdv { Text = text, CharacterFormat = format.Clone() });
        }
    }

    public sealed class BlockAdvCollection : List<BlockAdv> { }

    public sealed class SectionAdv : CompositeNode
    {
        public BlockAdvCollection Blocks { get; } = new BlockAdvCollection();
    }

    public sealed class SectionAdvCollection : List<SectionAdv> { }

    /// <summary>A place in the document: paragraph and offset in the first section.</summary>
    public sealed class TextPosition
    {
        readonly DocumentAdv document;

        internal TextPosition(DocumentAdv document, int paragraph, int offset) { this.document = document; ParagraphIndex = paragraph; Offset = offset; }

        internal int ParagraphIndex { get; private set; }
        internal int Offset { get; private set; }

        public string HierarchicalIndex => $"0;{ParagraphIndex};{Offset}";
        public ParagraphAdv Paragraph => document.Paragraphs[ParagraphIndex];

        public void MoveToWordStart()
        {
            var text = Paragraph.Text;
            while (Offset > 0 && char.IsWhiteSpace(text[Offset - 1])) Offset--;
            while (Offset > 0 && !char.IsWhiteSpace(text[Offset - 1])) Offset--;
        }

        public void MoveToWordEnd()
        {
            var text = Paragraph.Text;
            while (Offset < text.Length && char.IsWhiteSpace(text[Offset])) Offset++;
            while (Offset < text.Length && !char.IsWhiteSpace(text[Offset])) Offset++;
        }

        internal int Absolute => document.Paragraphs.Take(ParagraphIndex).Sum(p => p.Text.Length + 1) + Offset;
    }

    public sealed class DocumentAdv : CompositeNode
    {
        public DocumentAdv() { Sections.Add(new SectionAdv()); Sections[0].Blocks.Add(new ParagraphAdv()); }

        public SectionAdvCollection Sections { get; } = new SectionAdvCollection();
        internal List<ParagraphAdv> Paragraphs => Sections[0].Blocks.OfType<ParagraphAdv>().ToList();
        internal string Text { get => string.Join("\r", Paragraphs.Select(p => p.Text)); set => SetText(value); }

        public TextPosition DocumentStart => new TextPosition(this, 0, 0);
        public TextPosition DocumentEnd => new TextPosition(this, Paragraphs.Count - 1, Paragraphs.Last().Text.Length);

        /// <summary>The position of a "section;paragraph;offset" index, or null where the document has none.</summary>
        public TextPosition GetTextPosition(string hierarchicalIndex)
        {
            var parts = hierarchicalIndex?.Split(';');
            if (parts == null || parts.Length != 3 || !int.TryParse(parts[1], out var paragraph) || !int.TryParse(parts[2], out var offset)) return null;
            var paragraphs = Paragraphs;
            return parts[0] == "0" && paragraph >= 0 && paragraph < paragraphs.Count && offset >= 0 && offset <= paragraphs[paragraph].Text.Length
                ? new TextPosition(this, paragraph, offset) : null;
        }

        internal TextPosition At(int absolute)
        {
            var paragraphs = Paragraphs;
            for (int i = 0; i < paragraphs.Count; i++)
            {
                if (absolute <= paragraphs[i].Text.Length) return new TextPosition(this, i, Math.Max(0, absolute));
                absolute -= paragraphs[i].Text.Length + 1;
            }
            return DocumentEnd;
        }

        /// <summary>Puts the text, its lines as paragraphs, in the format in place of what lies between the positions; the
        /// paragraphs the edit does not reach keep their formats, and a paragraph a line break opens takes the one it breaks.</summary>
        internal void Replace(TextPosition start, TextPosition end, string text, CharacterFormat format)
        {
            var blocks = Sections[0].Blocks;
            var paragraphs = Paragraphs;
            var paragraph = paragraphs[start.ParagraphIndex];
            var tail = paragraphs[end.ParagraphIndex].Cut(end.Offset);
            paragraph.Cut(start.Offset);
            foreach (var joined in paragraphs.Skip(start.ParagraphIndex + 1).Take(end.ParagraphIndex - start.ParagraphIndex)) blocks.Remove(joined);
            var lines = text.Split('\r');
            paragraph.Append(lines[0], format);
            foreach (var line in lines.Skip(1))
            {
                var next = new ParagraphAdv { Mark = format.Clone() };
                next.ParagraphFormat.TextAlignment = paragraph.ParagraphFormat.TextAlignment;
                blocks.Insert(blocks.IndexOf(paragraph) + 1, paragraph = next);
                paragraph.Append(line, format);
            }
            paragraph.Inlines.AddRange(tail);
        }

        void SetText(string text)
        {
            var blocks = Sections[0].Blocks;
            blocks.Clear();
            foreach (var line in text.Replace("\r\n", "\r").Replace('\n', '\r').Split('\r'))
                blocks.Add(new ParagraphAdv { Text = line });
        }
    }

    public sealed class SelectionAdv
    {
        readonly SfRichTextBoxAdv owner;

        CharacterFormat format;

        internal SelectionAdv(SfRichTextBoxAdv owner) { this.owner = owner; Select(owner.Document.DocumentStart, owner.Document.DocumentStart); }

        public TextPosition Start { get; private set; }
        public TextPosition End { get; private set; }
        /// <summary>The format of the selection's first character; at a caret, the format the text typed there takes (set on an
        /// empty paragraph, its mark's).</summary>
        public CharacterFormat CharacterFormat => format;
        public ParagraphFormat ParagraphFormat => Start.Paragraph.ParagraphFormat;
        public string Text => owner.Document.Text.Substring(Start.Absolute, End.Absolute - Start.Absolute);

        public void Select(TextPosition start, TextPosition end)
        {
            if (start.Absolute > end.Absolute) (start, end) = (end, start);
            Start = start;
            End = end;
            bool caret = start.Absolute == end.Absolute;
            format = Start.Paragraph.FormatAt(caret ? Start.Offset : Start.Offset + 1);
            if (caret && Start.Paragraph.Inlines.Count > 0) format = format.Clone();
        }

        public void InsertText(string text) => Replace(text);
        /// <summary>
        /// breakType is ignored, so a page break opens a new paragraph like a line break does,
        /// where Syncfusion's control inserts a page break.
        /// </summary>
        public void InsertBreak(BreakType breakType) => Replace("\r");
        public void Delete() => Replace(Start.Absolute == End.Absolute ? null : "");

        void Replace(string text)
        {
            if (text == null) return;
            text = text.Replace("\r\n", "\r").Replace('\n', '\r');
            var at = Start.Absolute;
            owner.Document.Replace(Start, End, text, format);
            Select(owner.Document.At(at + text.Length), owner.Document.At(at + text.Length));
            owner.Changed();
        }
    }

    public sealed class TextSearchResult
    {
        readonly SelectionAdv selection;
        internal TextSearchResult(SelectionAdv selection) { this.selection = selection; }
        public void Replace(string replaceText) => selection.InsertText(replaceText);
    }

    public sealed class ContentChangedEventArgs : EventArgs { }
    public delegate void ContentChangedEventHandler(object obj, ContentChangedEventArgs args);

    public class CommandBase : ICommand
    {
        readonly Action<object> execute;
        internal CommandBase(Action<object> execute) { this.execute = execute; }
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => execute != null;
        public void Execute(object parameter) => execute?.Invoke(parameter);
    }

    public class SfRichTextBoxAdv : Control
    {
        /// <summary>
        /// clipboard is a field of this control that the Copy, Cut and Paste commands share, so
        /// nothing goes to or comes from the system clipboard, as it does with Syncfusion's
        /// control.
        /// </summary>
        string undo, redo, clipboard;

        public SfRichTextBoxAdv()
        {
            Selection = new SelectionAdv(this);
            SelectAllCommand = new CommandBase(_ => Selection.Select(Document.DocumentStart, Document.DocumentEnd));
            CopyCommand = new CommandBase(_ => clipboard = Selection.Text);
            CutCommand = new CommandBase(_ => { clipboard = Selection.Text; Selection.InsertText(""); });
            PasteCommand = new CommandBase(_ => { if (clipboard != null) Selection.InsertText(clipboard); });
            DeleteCommand = new CommandBase(_ => Selection.Delete());
            // No edit ever sets undo, so UndoCommand does nothing until RedoCommand has run, and
            // RedoCommand needs what UndoCommand leaves; even then only the plain text is
            // restored, and character formats and alignment are lost. Syncfusion's control keeps a
            // history of edits and undoes them.
            UndoCommand = new CommandBase(_ => { if (undo != null) { redo = Document.Text; Document.Text = undo; undo = null; Selection.Select(Document.DocumentEnd, Document.DocumentEnd); } });
            RedoCommand = new CommandBase(_ => { if (redo != null) { undo = Document.Text; Document.Text = redo; redo = null; Selection.Select(Document.DocumentEnd, Document.DocumentEnd); } });
            // Tables and pictures need Word content, which this text document has not.
            InsertTableCommand = InsertRowCommand = InsertColumnCommand = InsertPictureCommand = DeleteTableCommand = DeleteRowCommand = DeleteColumnCommand = new CommandBase(null);
        }

        public DocumentAdv Document { get; } = new DocumentAdv();
        public SelectionAdv Selection { get; }
        public FocusState FocusState { get; private set; }
        public ICommand SelectAllCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand CutCommand { get; }
        public ICommand PasteCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand UndoCommand { get; }
        public ICommand RedoCommand { get; }
        public ICommand InsertTableCommand { get; }
        public ICommand InsertRowCommand { get; }
        public ICommand InsertColumnCommand { get; }
        public ICommand InsertPictureCommand { get; }
        public ICommand DeleteTableCommand { get; }
        public ICommand DeleteRowCommand { get; }
        public ICommand DeleteColumnCommand { get; }

        public event ContentChangedEventHandler ContentChanged;

        internal void Changed() => ContentChanged?.Invoke(this, new ContentChangedEventArgs());

        /// <summary>
        /// Only the FocusState property changes, and keyboard focus is never moved, unlike
        /// Control.Focus. The call always returns true.
        /// </summary>
        public new bool Focus(FocusState value)
        {
            FocusState = value;
            return true;
        }

        /// <summary>
        /// The whole-word options only choose case sensitivity here, and a match inside a word is
        /// found too; Syncfusion's control honours the whole-word option. The search always starts
        /// at the beginning of the document, so repeated calls find the same first match.
        /// </summary>
        public TextSearchResult Find(string text, FindOptions findOptions)
        {
            var comparison = findOptions == FindOptions.CaseSensitive || findOptions == FindOptions.CaseSensitiveWholeWord ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var at = Document.Text.IndexOf(text, comparison);
            if (at < 0) return null;
            Selection.Select(Document.At(at), Document.At(at + text.Length));
            return new TextSearchResult(Selection);
        }

        /// <summary>
        /// A stream that is not a Word file is read as plain text, so RTF or HTML markup would
        /// appear as text, where Syncfusion's control parses those formats.
        /// </summary>
        public async Task LoadAsync(StorageFile file)
        {
            using (var stream = await file.OpenStreamForReadAsync())
                if (WordFile.IsWord(stream))
                {
                    var blocks = Document.Sections[0].Blocks;
                    blocks.Clear();
                    blocks.AddRange(WordFile.Read(stream));
                    if (blocks.Count == 0) blocks.Add(new ParagraphAdv());
                }
                else
                    using (var reader = new StreamReader(stream))
                        Document.Text = await reader.ReadToEndAsync();
            undo = redo = null;
            Selection.Select(Document.DocumentStart, Document.DocumentStart);
        }

        public void Save(StorageFile file)
        {
            if (file.FileType.Equals(".docx", StringComparison.OrdinalIgnoreCase))
                using (var stream = new FileStream(file.Path, FileMode.Create, FileAccess.Write, FileShare.Read)) Save(stream, FormatType.Docx);
            else
                File.WriteAllText(file.Path, Document.Text.Replace("\r", Environment.NewLine));
        }

        /// <summary>
        /// Every format but Docx is written as plain text with platform line ends, so Doc, Rtf and
        /// Html produce no such document, unlike Syncfusion's control, which writes each of these
        /// formats.
        /// </summary>
        public void Save(Stream stream, FormatType formatType)
        {
            if (formatType == FormatType.Docx)
            {
                WordFile.Write(Document.Paragraphs, stream);
                return;
            }
            var writer = new StreamWriter(stream);
            writer.Write(Document.Text.Replace("\r", Environment.NewLine));
            writer.Flush();
        }
    }
}

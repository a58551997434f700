// Stand-in for Syncfusion's SfRichTextBoxAdv (UWP): a document of paragraphs with one selection; positions are
// "section;paragraph;offset" indexes. A Word file is read and a .docx file or Docx stream written as a Word document
// (WordFile.cs); other files as text. Formatting is kept per paragraph.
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
    }

    public sealed class ParagraphFormat
    {
        public Windows.UI.Xaml.TextAlignment TextAlignment { get; set; } = Windows.UI.Xaml.TextAlignment.Left;
    }

    public sealed class SpanAdv : Node
    {
        public string Text { get; set; } = "";
        public CharacterFormat CharacterFormat { get; } = new CharacterFormat();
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
                var format = Inlines.FirstOrDefault()?.CharacterFormat;
                Inlines.Clear();
                if (value.Length == 0) return;
                var span = new SpanAdv { Text = value };
                if (format != null) { span.CharacterFormat.FontSize = format.FontSize; span.CharacterFormat.FontColor = format.FontColor; }
                Inlines.Add(span);
            }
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

        internal SelectionAdv(SfRichTextBoxAdv owner) { this.owner = owner; Start = End = owner.Document.DocumentStart; }

        public TextPosition Start { get; private set; }
        public TextPosition End { get; private set; }
        public CharacterFormat CharacterFormat => Start.Paragraph.Inlines.FirstOrDefault()?.CharacterFormat ?? new CharacterFormat();
        public ParagraphFormat ParagraphFormat => Start.Paragraph.ParagraphFormat;
        public string Text => owner.Document.Text.Substring(Start.Absolute, End.Absolute - Start.Absolute);

        public void Select(TextPosition start, TextPosition end)
        {
            if (start.Absolute > end.Absolute) (start, end) = (end, start);
            Start = start;
            End = end;
        }

        public void InsertText(string text) => Replace(text);
        public void InsertBreak(BreakType breakType) => Replace("\r");
        public void Delete() => Replace(Start.Absolute == End.Absolute ? null : "");

        void Replace(string text)
        {
            if (text == null) return;
            var all = owner.Document.Text;
            var at = Start.Absolute;
            owner.Document.Text = all.Substring(0, at) + text + all.Substring(End.Absolute);
            Start = End = owner.Document.At(at + text.Length);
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
        string undo, redo, clipboard;

        public SfRichTextBoxAdv()
        {
            Selection = new SelectionAdv(this);
            SelectAllCommand = new CommandBase(_ => Selection.Select(Document.DocumentStart, Document.DocumentEnd));
            CopyCommand = new CommandBase(_ => clipboard = Selection.Text);
            CutCommand = new CommandBase(_ => { clipboard = Selection.Text; Selection.InsertText(""); });
            PasteCommand = new CommandBase(_ => { if (clipboard != null) Selection.InsertText(clipboard); });
            DeleteCommand = new CommandBase(_ => Selection.Delete());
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

        public new bool Focus(FocusState value)
        {
            FocusState = value;
            return true;
        }

        public TextSearchResult Find(string text, FindOptions findOptions)
        {
            var comparison = findOptions == FindOptions.CaseSensitive || findOptions == FindOptions.CaseSensitiveWholeWord ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var at = Document.Text.IndexOf(text, comparison);
            if (at < 0) return null;
            Selection.Select(Document.At(at), Document.At(at + text.Length));
            return new TextSearchResult(Selection);
        }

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

// Stand-in for the UWP host API (Windows.UI.Text): a rich edit document as plain text with one selection (no formatting is kept).
using System;

namespace Windows.UI.Text
{
    /// <summary>
    /// The document is a plain string with one undo step, and units and most options are ignored.
    /// </summary>
    public enum TextGetOptions : uint { None = 0, AdjustCrlf = 1, UseCrlf = 2, NoHidden = 8 }
    public enum TextSetOptions : uint { None = 0, UnicodeBidi = 1, FormatRtf = 8192 }
    public enum TextRangeUnit { Character = 0, Word = 1, Sentence = 2, Paragraph = 3, Line = 4, Story = 5 }
    public enum FindOptions : uint { None = 0, Word = 2, Case = 4 }
    public enum FormatEffect { Off, On, Toggle, Undefined }

    public sealed class CharacterFormat
    {
        public Color ForegroundColor { get; set; }
    }

    public class TextRange
    {
        internal readonly RichEditTextDocument Document;
        int start, end;

        internal TextRange(RichEditTextDocument document, int start, int end) { Document = document; SetRange(start, end); }

        public CharacterFormat CharacterFormat { get; } = new CharacterFormat();
        public int StartPosition { get => start; set => SetRange(value, Math.Max(value, end)); }
        public int EndPosition { get => end; set => SetRange(Math.Min(start, value), value); }
        public string Text => Document.Text.Substring(start, end - start);

        public void SetRange(int startPosition, int endPosition)
        {
            start = Math.Max(0, Math.Min(startPosition, Document.Text.Length));
            end = Math.Max(start, Math.Min(endPosition, Document.Text.Length));
        }

        /// <summary>The 1-based index of the unit holding the start: its character position, word, paragraph or line.</summary>
        public int GetIndex(TextRangeUnit unit)
        {
            var before = Document.Text.Substring(0, start);
            switch (unit)
            {
                case TextRangeUnit.Character: return start + 1;
                case TextRangeUnit.Word: return before.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length + (before.EndsWith(" ") || before.Length == 0 ? 1 : 0);
                default: return before.Split('\r', '\n').Length;
            }
        }

        /// <summary>Puts the range at the index (characters: a 0-based position), extending it when asked.</summary>
        public void SetIndex(TextRangeUnit unit, int index, bool extend) => SetRange(index, extend ? Math.Max(end, index) : index);

        /// <summary>
        /// Matching is always case-sensitive, while Windows ignores case without FindOptions.Case;
        /// a negative scanLength, a backward search on Windows, never matches here.
        /// </summary>
        public int FindText(string value, int scanLength, FindOptions options)
        {
            var at = Document.Text.IndexOf(value, start, StringComparison.Ordinal);
            if (at < 0 || at + value.Length > start + scanLength) return 0;
            SetRange(at, at + value.Length);
            return value.Length;
        }

        /// <summary>Widens the range to the whole story (the only unit its callers ask for).</summary>
        public int Expand(TextRangeUnit unit) { var length = end - start; SetRange(0, Document.Text.Length); return end - start - length; }

        public int MoveLeft(TextRangeUnit unit, int count, bool extend) => Move(-count, extend);
        public int MoveRight(TextRangeUnit unit, int count, bool extend) => Move(count, extend);

        /// <summary>
        /// This moves by characters whatever the unit, and returns the full count even when clamped
        /// at an end, while Windows returns the units actually moved.
        /// </summary>
        int Move(int count, bool extend)
        {
            var to = Math.Max(0, Math.Min(Document.Text.Length, (count < 0 ? start : end) + count));
            SetRange(extend ? Math.Min(start, to) : to, extend ? Math.Max(end, to) : to);
            return count;
        }

        /// <summary>Replaces the range with the text and puts the insertion point after it.</summary>
        public void TypeText(string value)
        {
            Document.Replace(start, end, value);
            SetRange(start + value.Length, start + value.Length);
        }
    }

    public sealed class TextSelection : TextRange
    {
        internal TextSelection(RichEditTextDocument document) : base(document, 0, 0) { }
    }

    public sealed class RichEditTextDocument
    {
        string undo;

        public RichEditTextDocument() { Selection = new TextSelection(this); }

        internal string Text { get; private set; } = "";

        public TextSelection Selection { get; }

        public void GetText(TextGetOptions options, out string value) => value = Text;

        public void SetText(TextSetOptions options, string value) => Replace(0, Text.Length, value ?? "");

        public TextRange GetRange(int startPosition, int endPosition) => new TextRange(this, startPosition, endPosition);

        /// <summary>
        /// There is only one level: Undo and Redo both swap the current text with the previous one.
        /// </summary>
        public void Undo() { if (undo != null) { var redo = Text; Text = undo; undo = redo; } }

        public void Redo() => Undo();

        internal void Replace(int start, int end, string value)
        {
            undo = Text;
            Text = Text.Substring(0, start) + value + Text.Substring(end);
            Selection.SetRange(Selection.StartPosition, Selection.EndPosition);
        }
    }
}

namespace Windows.UI.Text.Core
{
    public enum CoreTextInputScope { Default = 0, Text = 49 }
}

/*
 * Holds a cursor location as four independent indexes for character, word, line and paragraph. No
 * relation between them is enforced, and the parameterless constructor leaves all four at zero.
 */
namespace Matrix.Shared.Utility.Text
{
    public class CursorPosition
    {
        public int CharacterIndex { get; set; }
        public int WordIndex { get; set; }
        public int LineIndex { get; set; }
        public int ParagraphIndex { get; set; }

        public CursorPosition()
        {
        }

        public CursorPosition(int characterIndex, int wordIndex, int lineIndex, int paragraphIndex)
        {
            CharacterIndex = characterIndex;
            WordIndex = wordIndex;
            LineIndex = lineIndex;
            ParagraphIndex = paragraphIndex;
        }
    }
}

/*
 * Describes a slice of text by its raw string and its raw start and end indexes. It also holds the
 * same indexes shifted inward past leading and trailing whitespace. Every value is computed once
 * in a constructor and is read-only afterwards. Only the four-argument constructor sets
 * ParagraphIndex and the two possible cursor indexes, which otherwise stay at 0 and -1.
 */
using System;

namespace Matrix.Shared.Utility.Text
{
    public class TextPortion
    {
        public Guid Id { get; }

        public string FullText { get; }

        public string TrimmedText { get; }

        public int StartingIndex { get; } = -1;

        public int EndingIndex { get; } = -1;

        public int FirstCharacterIndex { get; } = -1;

        public int LastCharacterIndex { get; } = -1;

        public int FirstPossibleCursorIndex { get; } = -1;

        public int LastPossibleCursorIndex { get; } = -1;

        public int ParagraphIndex { get; }

        public TextPortion(string fullText, int startingIndex, int endingIndex)
        {
            // A fresh Guid per instance, so two portions with identical text and indexes are still
            // told apart by Id.
            Id = Guid.NewGuid();
            FullText = fullText;
            StartingIndex = startingIndex;
            EndingIndex = endingIndex;
            TrimmedText = GetText(fullText);

            FirstCharacterIndex = GetFirstCharacterIndex(fullText, startingIndex);
            LastCharacterIndex = GetLastCharacterIndex(fullText, endingIndex);
        }

        public TextPortion(string fullText, int startingIndex, int endingIndex, int paragraphIndex)
        {
            Id = Guid.NewGuid();
            FullText = fullText;
            StartingIndex = startingIndex;
            EndingIndex = endingIndex;
            TrimmedText = GetText(fullText);

            FirstCharacterIndex = GetFirstCharacterIndex(fullText, startingIndex);
            LastCharacterIndex = GetLastCharacterIndex(fullText, endingIndex);

            ParagraphIndex = paragraphIndex;
            // Each paragraph after the first adds one. Example: FirstCharacterIndex 12 and
            // LastCharacterIndex 13 in paragraph 3 give 12+1+2 = 15 and 13+2+2 = 17.
            FirstPossibleCursorIndex = FirstCharacterIndex + 1 + (paragraphIndex - 1);
            LastPossibleCursorIndex = LastCharacterIndex + 2 + (paragraphIndex - 1);
        }

        private string GetText(string realText)
        {
            string result = realText;
            // Null or whitespace-only text yields an empty TrimmedText, and the two helpers below
            // then return the raw indexes unchanged.
            if (string.IsNullOrWhiteSpace(realText))
            {
                result = string.Empty;
            }
            else
            {
                result = realText.Trim();
            }

            return result;
        }

        private int GetFirstCharacterIndex(string realText, int realStartingIndex)
        {
            int result = realStartingIndex;
            if (!string.IsNullOrWhiteSpace(realText))
            {
                int i = 0;
                int c = 0;
                // Counts leading whitespace, with c advancing inside the condition. The scan stops
                // at the first non-space character, which exists because all-whitespace text never
                // reaches this block. Example: '  hi ' starting at 10 gives i = 2 and a result of
                // 12.
                while (c >= 0 && c < realText.Length && char.IsWhiteSpace(realText[c++]))
                {
                    i++;
                }

                result = realStartingIndex + i;
            }

            return result;
        }

        private int GetLastCharacterIndex(string realText, int realEndingIndex)
        {
            int result = realEndingIndex;
            if (!string.IsNullOrWhiteSpace(realText))
            {
                int i = 0;
                int c = realText.Length - 1;
                // Same scan run backwards from the end. Example: '  hi ' ending at 14 has one
                // trailing space, giving 13.
                while (c >= 0 && c < realText.Length && char.IsWhiteSpace(realText[c--]))
                {
                    i++;
                }

                result = realEndingIndex - i;
            }

            return result;
        }
    }
}

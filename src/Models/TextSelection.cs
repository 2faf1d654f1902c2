using System;

namespace MarkdownEditor.Models
{
    /// <summary>
    /// A range of the document from Start to the exclusive End.
    /// </summary>
    public class TextSelection
    {
        public int Start { get; set; }
        public int End { get; set; }
        public int Length => End - Start;

        public TextSelection()
        {
        }

        public TextSelection(int start, int end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Keeps both ends within 0..textLength and puts Start before End.
        /// </summary>
        public void Normalize(int textLength)
        {
            var start = Math.Clamp(Start, 0, textLength);
            var end = Math.Clamp(End, 0, textLength);
            Start = Math.Min(start, end);
            End = Math.Max(start, end);
        }

        public void CopyFrom(TextSelection other)
        {
            Start = other.Start;
            End = other.End;
        }
    }
}

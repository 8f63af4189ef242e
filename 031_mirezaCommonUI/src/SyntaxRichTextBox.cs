/*
 * A RichTextBox that colors its text with regexes the caller supplies. Each time the text changes,
 * it finds the line that holds the caret and resets that line to white. It then colors every match
 * of each regex that is set, by selecting the match's range and setting the selection color.
 * Repaints are held back while this happens, so the selection jumps are not drawn. ProcessAllLines
 * recolors every line in the same way. It runs when character code 22 arrives while only Control
 * is held.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Drawing;

namespace mireza.Common.UI
{
    public class SyntaxRichTextBox : System.Windows.Forms.RichTextBox
    {
        private string _origText = String.Empty;
        /// <summary>
        /// Text of the line being colored. Regex match indices are relative to it, and
        /// _startPositon turns them into text offsets.
        /// </summary>
        private string _Lines = string.Empty;

        /// <summary>
        /// Offset in the whole text where the current line starts. OnTextChanged and
        /// ProcessAllLines write it before Colorize reads it.
        /// </summary>
        private int _startPositon = 0;
        private int _lengthText = 0;
        private int _lineLength = 0;
        private int _endLine = 0;
        private int _origStartPos = 0;

        Color _keywordColor;

        public const int WM_PAINT = 0x000F;

        private bool _shouldPaint;
        private string _commentIndicator;

        private Color _commentColor;
        private Color _stringColor;
        private Color _integerColor;
        private Color _varColor;
        private Color _replacementColor;

        private RegexOptions _defaultRegOpts = RegexOptions.Multiline;
        Regex _regKeywords;
        Regex _regNumbers;
        Regex _regVars;
        Regex _regReplacementVars;
        Regex _regComments;

        public SyntaxRichTextBox()
            : base()
        {
            Comment = "#";
            base.ForeColor = Color.White;

            CommentColor = Color.FromArgb(0x7FBA23);            // green
            StringColor = Color.FromArgb(0xF04E23);             // orange-red
            IntegerColor = Color.FromArgb(0xFF6300);            // orange
            VarColor = Color.FromArgb(0x00AEFF);                // light-blue
            KeywordColor = Color.FromArgb(0x00AEFF);            // light-blue
            ReplacementColor = Color.FromArgb(0xFF0000);        // red

            SuspendLayout();
            KeyPress += new KeyPressEventHandler((s, e) =>
            {
                // The check requires the modifier state to be exactly Control; Control combined
                // with Shift or Alt does not trigger it.
                if (e.KeyChar == (char)22 && Control.ModifierKeys == Keys.Control)
                {
                    ProcessAllLines();
                }
            });
            ResumeLayout(false);

            ShouldPaint = true;
        }
        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                base.Text = value;
            }

        }

        #region "Properties"
        public Color KeywordColor
        {
            get
            {
                return _keywordColor;
            }

            set
            {
                _keywordColor = value;
            }
        }

        public bool ShouldPaint
        {
            get
            {
                return _shouldPaint;
            }
            set
            {
                _shouldPaint = value;
            }
        }

        public string Comment
        {
            get
            {
                return _commentIndicator;
            }
            set
            {
                _commentIndicator = value;
            }
        }

        public Color CommentColor
        {
            get
            {
                return _commentColor;
            }
            set
            {
                _commentColor = value;
            }
        }

        public Color StringColor
        {
            get
            {
                return _stringColor;
            }
            set
            {
                _stringColor = value;
            }
        }

        public Color IntegerColor
        {
            get
            {
                return _integerColor;
            }
            set
            {
                _integerColor = value;
            }
        }

        public Color VarColor
        {
            get
            {
                return _varColor;
            }
            set
            {
                _varColor = value;
            }
        }

        public Color ReplacementColor
        {
            get
            {
                return _replacementColor;
            }
            set
            {
                _replacementColor = value;
            }
        }

        public Regex RegKeywords
        {
            get
            {
                return _regKeywords;
            }
            set
            {
                _regKeywords = value;
            }
        }

        public Regex RegNumbers
        {
            get
            {
                return _regNumbers;
            }
            set
            {
                _regNumbers = value;
            }
        }

        public Regex RegVars
        {
            get
            {
                return _regVars;
            }
            set
            {
                _regVars = value;
            }
        }

        public Regex RegReplacementVars
        {
            get
            {
                return _regReplacementVars;
            }
            set
            {
                _regReplacementVars = value;
            }
        }

        public Regex RegComments
        {
            get
            {
                return _regComments;
            }
            set
            {
                _regComments = value;
            }
        }
        #endregion

        #region "Overridden Functions"
        protected override void WndProc(ref Message m)
        {
            // While ShouldPaint is false, paint messages are not passed to the base control, so
            // nothing is redrawn until coloring ends.
            if (m.Msg == WM_PAINT)
            {
                if (ShouldPaint)
                {
                    base.WndProc(ref m);
                }
                else
                {
                    m.Result = IntPtr.Zero;
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _lengthText = TextLength;
            int CursorPosition = SelectionStart;
            int CursorLength = SelectionLength;

            ShouldPaint = false;

            _startPositon = CursorPosition;
            // Walks back from the caret to the character just after the previous '\n', or to 0.
            // For "ab\ncd" with the caret at 4, this stops at 3.
            while (_startPositon > 0 && this.Text[_startPositon - 1] != '\n')
            {
                _startPositon--;
            }

            _endLine = CursorPosition;
            // Walks forward to the next '\n' or to the end. In the same example it stops at 5,
            // which gives a length of 2 and the line "cd".
            while (_endLine < Text.Length && this.Text[_endLine] != '\n')
            {
                _endLine++;
            }

            _lineLength = _endLine - _startPositon;
            _Lines = Text.Substring(_startPositon, _lineLength);

            Colorize();

            ShouldPaint = true;

            base.OnTextChanged(e);
        }
        #endregion

        private void Colorize()
        {
            int CursorPosition = SelectionStart;

            // The whole line is set to white first, so text that no longer matches loses any color
            // it had before.
            SelectionStart = _startPositon;
            SelectionLength = _lineLength;
            SelectionColor = Color.White;

            // The styles are applied in order: keywords, numbers, vars, replacement vars, then
            // comments. Where matches overlap, the later color wins, so comment color overrides
            // the rest.
            if (RegKeywords != null)
                applyStyle(RegKeywords, _keywordColor);

            if (RegNumbers != null)
                applyStyle(RegNumbers, IntegerColor);

            if (RegVars != null)
                applyStyle(RegVars, VarColor);

            if (RegReplacementVars != null)
                applyStyle(RegReplacementVars, ReplacementColor);

            if (RegComments != null)
                applyStyle(RegComments, _commentColor);

            // The caret goes back to where it was with nothing selected. The selection color is
            // set to white so that newly typed text starts white.
            SelectionStart = CursorPosition;
            SelectionLength = 0;
            SelectionColor = Color.White;
            _origStartPos = CursorPosition;
        }

        private void applyStyle(Regex rExp, Color wordColor)
        {
            if (rExp == null)
            {
                return;
            }

            // Each match is moved from a line position to a text position. For a line starting at
            // 10, a match at index 3 with length 4 colors offsets 13 to 16.
            for (Match m = rExp.Match(_Lines); m.Success; m = m.NextMatch())
            {
                int pos = _startPositon + m.Index;
                int length = m.Length;

                SelectionStart = pos;
                SelectionLength = length;
                SelectionColor = wordColor;
            }
        }

        /// <summary>
        /// Colorizes every line of the text.
        /// </summary>
        public void ProcessAllLines()
        {
            ShouldPaint = false;

            int iStart = 0;

            int pos = SelectionStart;

            // Lines is read again on each pass of the loop, and each line is colored through the
            // same Colorize path as a single-line edit.
            for (int i = 0; i < Lines.Length; i++)
            {

                _Lines = Lines[i];

                _startPositon = iStart;
                _endLine = _startPositon + _Lines.Length;
                _lineLength = _endLine - _startPositon;

                Colorize();

                // Adds one for the line break that Lines removes. For the lines "ab" and "cde",
                // the starts are 0 and 3.
                iStart += Lines[i].Length + 1;

            }

            ShouldPaint = true;
        }
    } // END-OF-CLASS

} // END-OF-NAMESPACE

/*
 * Wraps two sub-probers, one for logical and one for visual Hebrew, and feeds each the same bytes.
 * It reports NotMe only once both have rejected the input. Name and encoding come from whichever
 * prober is stored as decided, and Confidence is fixed at zero. Switching IsActive from false to
 * true calls Reset, which marks the prober active. While it is inactive, HandleData returns the
 * current state without reading the buffer.
 */
using CharDetSharp.Properties;
using System;
using System.Text;

namespace CharDetSharp.UniversalCharDet
{
    /// <summary>
    /// Decides between logical and visual Hebrew encodings
    /// </summary>
    internal sealed class HebrewProber : ICharSetProber
    {
        private byte _prev;
        private byte _beforePrev;
        private bool _isActive;
        private ProbingState _state;
        private ICharSetProber _decidedProber;
        private ICharSetProber _logicalProber;
        private ICharSetProber _visualProber;

        public HebrewProber()
        {
            _state = ProbingState.Detecting;
        }

        public string CharSetName
        {
            get { return _decidedProber.CharSetName; }
        }

        public Encoding CharSet
        {
            get { return _decidedProber.CharSet; }
        }

        public ProbingState State
        {
            get { return _state; }
        }

        public float Confidence
        {
            get { return 0f; }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Reset runs only on the false-to-true edge; setting true when already active, or
                // setting false, skips it.
                if (!_isActive & value)
                {
                    Reset();
                }
                _isActive = value;
            }
        }

        /// <summary>
        /// Membership test against a fixed set of five byte values; any byte outside the set
        /// returns false.
        /// </summary>
        internal static bool IsFinal(byte c)
        {
            switch (c)
            {
                case 234:
                case 237:
                case 239:
                case 243:
                    return true;
            }
            return c == 245;
        }

        /// <summary>
        /// Membership test against a fixed set of four byte values, none of which appear in
        /// IsFinal's set.
        /// </summary>
        internal static bool IsNonFinal(byte c)
        {
            switch (c)
            {
                case 235:
                case 238:
                case 240:
                    return true;
            }
            return c == 244;
        }

        public ProbingState HandleData(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer), Resources.NullArgument);
            }
            // The null check comes first because reading buffer.Length would otherwise throw
            // NullReferenceException instead of ArgumentNullException.
            return HandleData(buffer, 0, buffer.Length);
        }

        public ProbingState HandleData(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer), Resources.NullArgument);
            }
            if (offset < 0)
            {
                throw new ArgumentException(Resources.NegativeArgument, nameof(offset));
            }
            if (!_isActive)
            {
                return _state;
            }
            _logicalProber.HandleData(buffer, offset, count);
            _visualProber.HandleData(buffer, offset, count);
            // Both sub-probers must reject; if either is still detecting or has matched, the state
            // is left unchanged.
            if (_logicalProber.State == ProbingState.NotMe && _visualProber.State == ProbingState.NotMe)
            {
                _state = ProbingState.NotMe;
                return _state;
            }
            return _state;
        }

        public void Reset()
        {
            _isActive = true;
        }
    }
}

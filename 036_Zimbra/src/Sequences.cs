/// <summary>
/// Number sequences that ResourceStrings folds into its key. Part of the hidden-string machinery:
/// this stand-in compiles and yields no numbers, so no string is decoded to plain text.
/// </summary>
internal static class Sequences
{
    internal sealed class TransformEnumerator : IItemSource<int>
    {
        private readonly int _seed;

        public TransformEnumerator(int seed)
        {
            _seed = seed;
        }

        public int Input { get; set; }

        public ITypedEnumerator<int> GetEnumerator()
        {
            return new EmptyEnumerator();
        }

        public IUntypedEnumerator OpenEnumerator()
        {
            return GetEnumerator();
        }

        private sealed class EmptyEnumerator : ITypedEnumerator<int>
        {
            public bool MoveNext() => false;
            public int Current() => 0;
            object IUntypedEnumerator.Current() => 0;
            public void Reset() { }
            public void Rewind() { }
        }
    }
}

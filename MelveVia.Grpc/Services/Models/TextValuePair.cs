namespace MelveVia.Grpc.Services.Models
{
    /// <summary>
    /// One option of a list the portal offers: the text shown and the value sent back.
    /// </summary>
    public class TextValuePair<TText, TValue>
    {
        public TextValuePair()
        {
        }

        public TextValuePair(TText text, TValue value)
        {
            Text = text;
            Value = value;
        }

        public TText Text { get; set; }

        public TValue Value { get; set; }
    }
}

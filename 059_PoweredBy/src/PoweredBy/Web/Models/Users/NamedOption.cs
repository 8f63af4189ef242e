namespace PoweredBy.Web.Models.Users
{
    /// <summary>
    /// One filter of the user grid as the browser gets it (UsersController.GetFilterConfiguration):
    /// the filter's name, its localized placeholder text and its options (TextValuePair list).
    /// </summary>
    public class NamedOption<TName, TText, TValue>
    {
        public NamedOption()
        {
        }

        public NamedOption(TName name, TText text, TValue value)
        {
            Name = name;
            Text = text;
            Value = value;
        }

        public TName Name { get; set; }

        public TText Text { get; set; }

        public TValue Value { get; set; }
    }
}

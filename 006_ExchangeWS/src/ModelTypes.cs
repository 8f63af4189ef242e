/// <summary>
/// Groups plain holder classes that keep private fields behind Get and Set methods, with no checks.
/// AssignmentRecord ties together an AssignmentKey, a ShareSummary, a subject and a note.
/// ShareSummary points to a ShareLinkInfo and carries two counts, and AssignmentHolder wraps one
/// AssignmentRecord.
/// </summary>
internal sealed class ModelTypes
{
    /// <summary>
    /// Holds one string, which stays null until SetValue is called.
    /// </summary>
    public sealed class AssignmentKey
    {
        private string _value;

        public string GetValue()
        {
            return _value;
        }

        public void SetValue(string value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Wraps a single AssignmentRecord reference; GetAssignment hands back that same object, so
    /// changes made through it show wherever it is shared.
    /// </summary>
    public sealed class AssignmentHolder
    {
        private AssignmentRecord _assignment;

        public AssignmentRecord GetAssignment()
        {
            return _assignment;
        }

        public void SetAssignment(AssignmentRecord value)
        {
            _assignment = value;
        }
    }

    /// <summary>
    /// Four independent string fields, each null until set; nothing here ties the address to the
    /// reference or checks either value.
    /// </summary>
    public sealed class ShareLinkInfo
    {
        private string _name;
        private string _description;
        private string _address;
        private string _reference;

        public string GetName()
        {
            return _name;
        }

        public void SetName(string value)
        {
            _name = value;
        }

        public string GetDescription()
        {
            return _description;
        }

        public void SetDescription(string value)
        {
            _description = value;
        }

        public string GetAddress()
        {
            return _address;
        }

        public void SetAddress(string value)
        {
            _address = value;
        }

        public string GetReference()
        {
            return _reference;
        }

        public void SetReference(string value)
        {
            _reference = value;
        }
    }

    /// <summary>
    /// Setters store the given references as they are, so a key or details object shared between
    /// records changes in all of them.
    /// </summary>
    public sealed class AssignmentRecord
    {
        private AssignmentKey _key;
        private ShareSummary _details;
        private string _subject;
        private string _note;

        public AssignmentKey GetKey()
        {
            return _key;
        }

        public void SetKey(AssignmentKey value)
        {
            _key = value;
        }

        public ShareSummary GetDetails()
        {
            return _details;
        }

        public void SetDetails(ShareSummary value)
        {
            _details = value;
        }

        public string GetSubject()
        {
            return _subject;
        }

        public void SetSubject(string value)
        {
            _subject = value;
        }

        public string GetNote()
        {
            return _note;
        }

        public void SetNote(string value)
        {
            _note = value;
        }
    }

    /// <summary>
    /// _total and _used default to 0 and are never compared here, so a used count above the total
    /// is accepted.
    /// </summary>
    public sealed class ShareSummary
    {
        private ShareLinkInfo _link;
        private int _total;
        private int _used;

        public ShareLinkInfo GetLink()
        {
            return _link;
        }

        public void SetLink(ShareLinkInfo value)
        {
            _link = value;
        }

        public int GetTotal()
        {
            return _total;
        }

        public void SetTotal(int value)
        {
            _total = value;
        }

        public int GetUsed()
        {
            return _used;
        }

        public void SetUsed(int value)
        {
            _used = value;
        }
    }
}

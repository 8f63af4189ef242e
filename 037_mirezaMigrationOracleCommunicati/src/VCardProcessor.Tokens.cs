namespace mireza.Migration.Oracle.Communications
{
    /// <summary>
    /// The rest of VCardProcessor: the vCard 3.0 property names (with their TYPE parameters, as
    /// the contacts server writes them) that ProcessCard and ProcessList switch on, and the kind
    /// values of an entry. Several names do not say which property they stand for; each value
    /// below is the property that the case it labels reads (e.g. TOKEN_VERSION sets the id, so it
    /// is UID).
    /// </summary>
    public partial class VCardProcessor
    {
        private const string TOKEN_BEGIN = "BEGIN";
        private const string VCARD_VALUE = "VCARD";

        // Id, names and titles.
        private const string TOKEN_VERSION = "UID";
        private const string TOKEN_VERSION1 = "X-EVOLUTION-UID";
        private const string TOKEN_N = "FN";
        private const string TOKEN_PHOTO = "N";
        private const string TOKEN_X_MS_OL_DEFAULT_POSTAL_ADDRESS = "NICKNAME";
        private const string TOKEN_TITLE = "TITLE";
        private const string TOKEN_ORG = "ORG";

        // Addresses: work, home, other.
        private const string TOKEN_ADR = "ADR;TYPE=WORK";
        private const string TOKEN_ADR2 = "ADR;TYPE=HOME";
        private const string TOKEN_ADR3 = "ADR;TYPE=OTHER";

        // E-mail addresses; the part after "EMAIL;TYPE=" (11 characters) is kept as the mode.
        private const string TOKEN_EMAIL = "EMAIL;TYPE=WORK";
        private const string TOKEN_EMAIL1 = "EMAIL;TYPE=HOME";
        private const string TOKEN_EMAIL2 = "EMAIL;TYPE=OTHER";
        private const string TOKEN_EMAIL3 = "EMAIL;TYPE=INTERNET";

        private const string TOKEN_IMPP = "IMPP";
        private const string TOKEN_NOTE1 = "NOTE";
        private const string TOKEN_URL = "URL";

        // Telephone numbers.
        private const string TOKEN_TEL_WORK = "TEL;TYPE=WORK";
        private const string TOKEN_TEL_HOME1 = "TEL;TYPE=HOME";
        private const string TOKEN_TEL_CELL = "TEL;TYPE=CELL";
        private const string TOKEN_TEL_PAGER = "TEL;TYPE=PAGER";
        private const string TOKEN_TEL_FAX = "TEL;TYPE=FAX";
        private const string TOKEN_TEL_VOICE = "TEL;TYPE=VOICE";

        private const string TOKEN_BDAY = "BDAY";
        private const string TOKEN_ANNIVERSARY = "X-ANNIVERSARY";

        // Custom and unknown fields, kept in the comments.
        private const string TOKEN_NOTE = "X-CUSTOM";
        private const string TOKEN_X_UNKNOWN = "X-UNKNOWN";
        private const string COMMENT_FROM_OLDER_DEVICE = "\r\nFrom an older device: ";

        // The kind of the entry: a distribution list ("group") or a contact of a kind.
        private const string TOKEN_X_ALT_ADDRESSBOOK = "X-ADDRESSBOOKSERVER-KIND";
        private const string FOLDER_DISTRIBUTION_LIST = "group";
        private const string TOKEN_X_EVOLUTION_EMAIL = "X-ADDRESSBOOKSERVER-MEMBER";

        // Kind values (compared in lower case) read as work or home.
        private const string TYPE_WORK = "work";
        private const string TYPE_HOME = "home";
        private const string TOKEN_ADR_HOME = "individual";
        private const string HINT_HOME = "personal";
    }
}

/*
 * A mutable record of an item's class together with its hidden and system flags.
 */
namespace mireza.Migration.Pst
{
    public class PstItem
    {
        private bool hidden;
        private bool system;
        private string sourceClass;

        /// <summary>
        /// All three values are stored through the property setters as given, with no validation,
        /// and they stay settable afterwards.
        /// </summary>
        public PstItem(string itemClass, bool isHidden, bool isSystem)
        {
            Class = itemClass;
            IsHidden = isHidden;
            IsSystem = isSystem;
        }

        public bool IsHidden
        {
            get
            {
                return hidden;
            }
            set
            {
                hidden = value;
            }
        }

        public bool IsSystem
        {
            get
            {
                return system;
            }
            set
            {
                system = value;
            }
        }

        public string Class
        {
            get
            {
                return sourceClass;
            }
            set
            {
                sourceClass = value;
            }
        }
    }
}

/*
 * Holds one text value, Content, which stays null until it is set.
 */
namespace mireza.Migration.Core {

    public class ICalEvent {

        private string ContentValue;

        public ICalEvent() {
        }

        public string Content { get { return ContentValue; } set { this.ContentValue = value; } }

    }
}

/*
 * Immutable set of display name, description and field name, filled only by the constructor and
 * returned by providers for a model member. It shares its name with System.Reflection.FieldInfo,
 * so files importing both namespaces need qualified names.
 */
namespace PoweredBy.Localization
{
    public class FieldInfo
    {
        public FieldInfo(string displayName, string description, string fieldName)
        {
            this.SetDisplayName(displayName);
            this.SetDescription(description);
            this.SetFieldName(fieldName);
        }

		public string DisplayName { get;  private set; }
        private void SetDisplayName(string value) => this.DisplayName = value;

		public string Description { get;  private set; }
        private void SetDescription(string value) => this.Description = value;

		public string FieldName { get;  private set; }
        private void SetFieldName(string value) => this.FieldName = value;
	}
}

/*
 * Names one script by a ScriptType and a string. Type defaults to EmbeddedResource, the enum's
 * zero value, and Script defaults to null.
 */
namespace mireza.Migration.Core
{
    public class ScriptReference
    {
        private mireza.Migration.Core.ScriptType typeField;
        private string scriptField;

        public ScriptReference()
        {
        }

        public mireza.Migration.Core.ScriptType Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        public string Script
        {
            get
            {
                return this.scriptField;
            }
            set
            {
                this.scriptField = value;
            }
        }
    }
}

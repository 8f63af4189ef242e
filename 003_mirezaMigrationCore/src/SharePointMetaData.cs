/*
 * Holds one field value together with the field's static name, its type, and any lookup or
 * user/group values attached to it. Both lists start out empty, but their setters accept any
 * value, including null.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class SharePointMetaData
    {
        private List<AclItem> _userGroupValues = new List<AclItem>();
        private List<string> _lookUpValues = new List<string>();
        private Type _type;
        private string _staticName = string.Empty;
        private object _data;

        public string FieldStaticName { get => _staticName; set => _staticName = value; }
        public object FieldData { get => _data; set => _data = value; }

        public List<AclItem> UserGroupValues { get => _userGroupValues; set => _userGroupValues = value; }

        public List<string> LookUpValues { get => _lookUpValues; set => _lookUpValues = value; }
        public Type FieldType { get => _type; set => _type = value; }
    }
}

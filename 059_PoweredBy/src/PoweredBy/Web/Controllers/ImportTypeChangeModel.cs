/*
 * Request model pairing a list of integer Ids with one UserType ImportType; the properties read
 * and write their fields without checks.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

namespace PoweredBy.Web.Controllers
{
    public class ImportTypeChangeModel
    {
        private List<int> _ids;
        private UserType _importType;

        public ImportTypeChangeModel()
        {
        }

        public List<int> Ids
        {
            get => _ids;
            set => _ids = value;
        }

        public UserType ImportType
        {
            get => _importType;
            set => _importType = value;
        }
    }
}

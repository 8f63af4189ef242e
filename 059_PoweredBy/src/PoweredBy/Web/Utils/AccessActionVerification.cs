/*
 * Verifier deriving from IAccessActionVerification that keeps the data access dependencies it is
 * constructed with and rejects null.
 */
using PoweredBy.Domain.Interfaces;
using System;
using System.Security.Principal;
using System.Web;

namespace PoweredBy.Web.Utils
{
    public class AccessActionVerification : IAccessActionVerification
    {
        private readonly IDataAccessDependencies _dataAccessDependencies;

        public AccessActionVerification(IDataAccessDependencies dataAccessDependencies)
        {
            // A null argument throws ArgumentNullException before the field is set.
            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException("Input dataAccessDependencies is null");
            }
            this._dataAccessDependencies = dataAccessDependencies;
        }
    }
}

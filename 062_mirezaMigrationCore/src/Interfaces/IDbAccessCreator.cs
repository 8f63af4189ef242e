/*
 * Creates database access for a type, with or without a user id. forceSqlServer defaults to false.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core.Interfaces
{
   public interface IDbAccessCreator
   {
      IDbAccess Create(Configuration configuration, Type type, bool inheritedMembers, bool forceSqlServer = false);

      IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceSqlServer = false);
   }
}

/*
 * Label owned by a user, with a new GUID Id for each instance. Exists asks the database whether
 * any entry for this user already carries the same LabelName.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    public class InternalLabel : InternalBase
    {
        string labelName;

        public string LabelName
        {
            get { return labelName; }
            set { labelName = value; }
        }

        public InternalLabel(Configuration configuration, string userId) : base(configuration, userId)
        {

            this.Id = System.Guid.NewGuid().ToString();
        }

        public override bool Exists()
        {
            try
            {
                // Matches on LabelName and DataOwner rather than Id, so a fresh instance with an
                // existing name reports true.
                var result = _dbAccess.GetEntries("LabelName", this.LabelName, "DataOwner", UserId);

                if (result == null || result.Length == 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            { //We can't be sure whether the remote server is up and running

                return true;

            }
        }

    }
}

/*
 * Holds one result record as a data contract with seven serialized members, each a property over a
 * private backing field with no validation or conversion.
 */
using System.Runtime.Serialization;

namespace PoweredBy.ResultsProvider
{
    [DataContract]
    public class ItemResultModel
    {
        private int operation;
        private string detailType;
        private int code;
        private string id;
        private string reason;
        private string details;
        private string userId;

        /// <summary>
        /// Operation and Code are plain ints with no range checks, so any value a sender supplies
        /// is stored as is.
        /// </summary>
        [DataMember]
        public int Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        /// <summary>
        /// The member is serialized under the property name DetailedType, not the field name
        /// detailType, so renaming this property changes what clients see.
        /// </summary>
        [DataMember]
        public string DetailedType
        {
            get { return detailType; }
            set { detailType = value; }
        }

        [DataMember]
        public int Code
        {
            get { return code; }
            set { code = value; }
        }

        [DataMember]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        public string Reason
        {
            get { return reason; }
            set { reason = value; }
        }

        [DataMember]
        public string Details
        {
            get { return details; }
            set { details = value; }
        }

        [DataMember]
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

    }
}

using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Base scan item validator implementation.
    /// </summary>
    public abstract class AbstractScanItemValidator : IScanItemValidator<ReportItemBase>
    {
        /// <summary>
        /// Per-call state set by Init, so one validator instance must not validate two items at
        /// once.
        /// </summary>
        protected ReportItemBase _item;
        protected string _name;
        protected List<LimitationData> _result;

        protected AbstractScanItemValidator()
        {
        }

        /// <summary>
        /// Validates the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public List<LimitationData> Validate(object item)
        {
            // Throws InvalidCastException when item is not a ReportItemBase.
            return Validate((ReportItemBase)item);
        }

        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public abstract List<LimitationData> Validate(ReportItemBase item);

        /// <summary>
        /// Initializes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        protected virtual void Init(ReportItemBase item)
        {
            // A new list on each call, so results of an earlier item are never carried over.
            _result = new List<LimitationData>();
            _item = item;
            _name = _item.ItemName;
        }


        /// <summary>
        /// Indicates for a Folder that any limitation is affecting all its subfolders and files
        /// </summary>
        /// <param name="namingLimitationReason"></param>
        /// <returns></returns>
        protected string WrapLimitationConsiderChildEffects(string namingLimitationReason)
        {
            // A blank reason is returned unchanged, so no suffix is added to an empty message.
            if (!string.IsNullOrWhiteSpace(namingLimitationReason) &&
                _item.IsFolder)
            {
                namingLimitationReason += " (Effects subfolders and files)";
            }
            return namingLimitationReason;
        }
    }
}

/*
 * Base for validators that each return a list of limitations for one report item. Init starts a
 * fresh result list and stores the item and its name in instance fields, which the subclass checks
 * then read, so an instance handles one item at a time.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
	public abstract class AbstractScanItemValidator : IScanItemValidator<ReportItemBase>, IScanItemValidator
	{
		protected ReportItemBase _item;
		protected string _name;
		protected List<LimitationData> _result;

		protected AbstractScanItemValidator() { }

		/// <summary>
		/// The cast throws InvalidCastException for any non-ReportItemBase value; a null is passed
		/// on to the typed overload.
		/// </summary>
		public List<LimitationData> Validate(object item)
		{
			return Validate((ReportItemBase)item);
		}

		public abstract List<LimitationData> Validate(ReportItemBase item);

		protected virtual void Init(ReportItemBase item)
		{
			_result = new List<LimitationData>();
			_item = item;
			_name = _item.ItemName;
		}

		/// <summary>
		/// Adds the suffix only for folders with a non-blank reason; a file or a blank reason comes
		/// back unchanged.
		/// </summary>
		protected string WrapLimitationConsiderChildEffects(string namingLimitationReason)
		{
			if (!string.IsNullOrWhiteSpace(namingLimitationReason) && _item.IsFolder)
			{
				namingLimitationReason += " Will prevent this folder, and all children, from migration";
			}
			return namingLimitationReason;
		}
	}
}

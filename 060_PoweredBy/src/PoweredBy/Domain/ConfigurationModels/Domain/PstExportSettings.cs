/*
 * Plain PST export options with no attributes or validation: archive naming and label, folder and
 * item filters, address and message-id handling, drafts, duplicates and encoding.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	public class PstExportSettings
	{
		public PstArchiveNaming PstArchiveNaming
		{
			get;
			set;
		}

		public bool PstIncludeFolderWithMissingContainerClass
		{
			get;
			set;
		}

		public string PstArchiveLabel
		{
			get;
			set;
		}

		/// <summary>
		/// Both lists start null and the bool flags start false until they are set.
		/// </summary>
		public List<string> PstSpecialFolderNames
		{
			get;
			set;
		}

		public bool PstReplaceAddresses
		{
			get;
			set;
		}

		public bool PstAutoGenMissingMessageIds
		{
			get;
			set;
		}

		public bool PstAllowDrafts
		{
			get;
			set;
		}

		public List<string> PstExcludedItemTypes
		{
			get;
			set;
		}

		public string PstEncoding
		{
			get;
			set;
		}

		public bool PstAllowDuplicateMessages
		{
			get;
			set;
		}
	}
}

/// <summary>
/// Holds three running totals for a transfer, exported items, imported items and data volume, each
/// a settable long without any checks.
/// </summary>
internal sealed class TransferStatistics
{
	private long exportItems;

	private long importItems;

	private long dataVolume;

	public long ExportItems
	{
		get
		{
			return exportItems;
		}
		set
		{
			exportItems = value;
		}
	}

	public long ImportItems
	{
		get
		{
			return importItems;
		}
		set
		{
			importItems = value;
		}
	}

	public long DataVolume
	{
		get
		{
			return dataVolume;
		}
		set
		{
			dataVolume = value;
		}
	}

	public TransferStatistics()
	{
	}
}

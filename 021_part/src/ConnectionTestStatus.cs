/// <summary>
/// Holds a test name and its status as two plain, unvalidated string properties.
/// </summary>
sealed internal class ConnectionTestStatus
{
	private string _test;
	private string _status;

	public string Test
	{
		get { return _test; }
		set { _test = value; }
	}

	public string Status
	{
		get { return _status; }
		set { _status = value; }
	}
}

/// <summary>
/// Holds three independent string values, each exposed through a get and set method pair; a value
/// stays null until its setter is called, and nothing is validated.
/// </summary>
internal sealed class TextHolder
{
	private string firstValue;

	private string secondValue;

	private string thirdValue;

	public string GetFirstValue()
	{
		return this.firstValue;
	}

	public void SetFirstValue(string value)
	{
		this.firstValue = value;
	}

	public string GetSecondValue()
	{
		return this.secondValue;
	}

	public void SetSecondValue(string value)
	{
		this.secondValue = value;
	}

	public string GetThirdValue()
	{
		return this.thirdValue;
	}

	public void SetThirdValue(string value)
	{
		this.thirdValue = value;
	}
}

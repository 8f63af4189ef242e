/*
 * Pairs a limitation category with its readable message for one report item.
 */
namespace mireza.Migration.Core.EnvironmentScan.Validation
{
	public class LimitationData
	{
		public LimitationData(LimitationState state, string message)
		{
			State = state;
			Message = message;
		}

		public string Message { get; set; }
		public LimitationState State { get; set; }
	}
}

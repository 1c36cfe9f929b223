/*
 * Integer pair that FormatCustomRanges serializes as a [low, high] JSON array under its key.
 */
namespace CYRINO.Dravalin
{
public static partial class GuildsV2
{
	public class CustomRange
	{
		public int HighValue;
		public int LowValue;

		public CustomRange(int lowValue, int highValue)
		{
			LowValue = lowValue;
			HighValue = highValue;
		}
	}
}
}

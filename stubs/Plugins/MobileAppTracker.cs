// Stand-in for the ad-attribution SDK (MobileAppTracker / HasOffers), not the real one: it keeps the ids it is started with.
public static class MobileAppTracker
{
	public static string AdvertiserId { get; private set; }
	public static string ConversionKey { get; private set; }

	public static void InitHasOffersAPI(string advertiserId, string conversionKey)
	{
		AdvertiserId = advertiserId;
		ConversionKey = conversionKey;
	}
}

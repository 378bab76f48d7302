/// <summary>
/// Holds the notification name that is posted when an ad reward is granted.
/// </summary>
public class AdProviderNotification
{
	public const string kRewardedAd = "AdProviderNotification.kRewardedAd";
}

/// <summary>
/// An ad network behind AdManager; places are the game's ad place names.
/// </summary>
public interface IAdProvider
{
	bool haveInterstitial();
	bool showInterstitial();
	bool haveRewardVideo(string place);
	void requestRewardVideoIfNeeded(string place);
	bool showRewardVideo(string place);
	bool showSmartAd(string place, int count);
	void saveCacheData();
}

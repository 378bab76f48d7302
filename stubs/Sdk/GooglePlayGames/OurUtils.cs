// Stand-in for the Google Play Games plugin for Unity (GooglePlayGames.OurUtils): only the namespace, which src/ imports.
namespace GooglePlayGames.OurUtils
{
	static class Placeholder
	{
	}
}

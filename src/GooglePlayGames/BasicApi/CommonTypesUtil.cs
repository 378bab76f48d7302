/*
 * Treats a ResponseStatus as success only when its value is positive.
 */
using GooglePlayGames.OurUtils;

namespace GooglePlayGames.BasicApi
{
	public class CommonTypesUtil
	{
		public static bool StatusIsSuccess(ResponseStatus status)
		{
			return status > 0;
		}
	}
}

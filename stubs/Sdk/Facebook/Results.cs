// Stand-in for the Facebook SDK for Unity (Facebook.Unity results): the answers FB gives through its callbacks.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }

		IDictionary<string, object> ResultDictionary { get; }

		bool Cancelled { get; }

		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IPayResult : IResult
	{
	}

	class Result : ILoginResult, IGraphResult, IPayResult
	{
		public Result(IDictionary<string, object> resultDictionary, string error, bool cancelled)
		{
			ResultDictionary = resultDictionary;
			Error = error;
			Cancelled = cancelled;
		}

		public string Error { get; }

		public IDictionary<string, object> ResultDictionary { get; }

		public bool Cancelled { get; }

		public string RawResult => MiniJSON.Json.Serialize(ResultDictionary);
	}
}

/*
 * Stand-in for the Facebook SDK for Unity (a sign-in service, not rebuilt): FB answers at once
 * for one stand-in user. Login gives a new token for that user, API("me...") gives its id, name
 * and email, ShareLink succeeds without a post id, and LogAppEvent logs. The answer of login and
 * share may be set to cancelled or to an error through StandInAnswer, and NoEmail signs in a user
 * who declined the email.
 */
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}

	public sealed class AccessToken
	{
		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
	}

	public static class FB
	{
		public enum Answer { Ok, Cancelled, Error, NoEmail }

		public static Answer StandInAnswer = Answer.Ok;

		const string UserId = "100001", UserName = "Stand-in Facebook User", UserEmail = "fb.user@localhost";

		static AccessToken token;

		sealed class Result : ILoginResult, IGraphResult, IShareResult
		{
			public string Error { get; set; }
			public bool Cancelled { get; set; }
			public AccessToken AccessToken { get; set; }
			public IDictionary<string, object> ResultDictionary { get; set; }
			public string PostId => null;
		}

		static Result Answered() => new Result {
			Cancelled = StandInAnswer == Answer.Cancelled,
			Error = StandInAnswer == Answer.Error ? "The stand-in was set to answer with an error" : null
		};

		public static void Init() { }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Result result = Answered();
			if (StandInAnswer == Answer.Ok || StandInAnswer == Answer.NoEmail) {
				token = new AccessToken { TokenString = Guid.NewGuid().ToString("N"), UserId = UserId };
				result.AccessToken = token;
			}
			callback(result);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Result result = new Result();
			if (token == null || !query.StartsWith("me")) {
				result.Error = "Not signed in, or no such path: " + query;
			} else {
				result.ResultDictionary = new Dictionary<string, object> { { "id", UserId }, { "name", UserName } };
				if (StandInAnswer != Answer.NoEmail) result.ResultDictionary["email"] = UserEmail;
			}
			callback(result);
		}

		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
		{
			UnityEngine.Debug.Log("FB: sharing " + contentURL + " (" + contentTitle + ": " + contentDescription + ")");
			callback(Answered());
		}

		public static void LogAppEvent(string logEvent) => UnityEngine.Debug.Log("FB event: " + logEvent);
	}
}

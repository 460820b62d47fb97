// Stand-in for Unity Ads (UnityEngine.Advertisements): a rewarded ad is always ready, and showing one
// prints a line and reports Finished on the next frame, or what a test set with SetNextResult.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public sealed class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		static ShowResult s_nextResult = ShowResult.Finished;

		static Advertisement()
		{
			EngineLoop.AddResetHandler(() => s_nextResult = ShowResult.Finished);
		}

		public static bool IsReady(string placementId)
		{
			return true;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			ShowResult result = s_nextResult;
			Debug.Log("Unity Ads: showing " + placementId + " (" + result + ")");
			Action<ShowResult> callback = showOptions != null ? showOptions.resultCallback : null;
			if (callback != null)
			{
				EngineLoop.Post(() => callback(result));
			}
		}

		/// <summary>Stand-in only: the result every later Show reports, until set again (Finished after EngineLoop.Reset).</summary>
		public static void SetNextResult(ShowResult result)
		{
			s_nextResult = result;
		}
	}
}

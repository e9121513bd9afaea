/*
 * Talks to a scoreboard HTTP server to post a score, load a page of scores or delete a player's
 * scores. Each public method only builds a path and returns the Send coroutine, which does nothing
 * until the caller runs it. Send reports to its callback with a ScorePage, or with null on
 * failure, and the callbacks turn that into success or fail calls on the IScoreboardHandler.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;

public static class Scoreboard {

	public static int PageSize = 10;
	// The scoreboard server's address; without one every request fails at once.
	public static string BaseUrl = Environment.GetEnvironmentVariable("SCOREBOARD_URL");

	/// <summary>
	/// Seconds before a request gives up, as UnityWebRequest.timeout counts them.
	/// </summary>
	private static int _Timeout = 10;

	[Serializable]
	private class ScorePost {
		public string id;
		public string name;
		public int score;
		public int time;
	}

	[Serializable]
	private class ScorePage {
		public int page;
		public HighScore[] scores;
	}

	public static IEnumerator PostScore(IScoreboardHandler handler, string mode, string id, HighScore score) {
		var post = new ScorePost { id = id, name = score.name, score = score.score, time = score.time };
		return Send("POST", "/scores/" + Uri.EscapeDataString(mode), JsonUtility.ToJson(post), result => {
			if (result == null) handler.ScoreboardPostFail();
			else handler.ScoreboardPostSuccess(mode, result.scores, result.page);
		});
	}

	// Explicit loads the given page, any other position the page holding the player's best score.
	public static IEnumerator LoadScores(IScoreboardHandler handler, string mode, string id, GlobalScorePosition position, int page) {
		// For example, Explicit with page 2 adds "&page=2"; any other position adds
		// "&position=home".
		string query = position == GlobalScorePosition.Explicit ? "&page=" + page : "&position=home";
		return Send("GET", "/scores/" + Uri.EscapeDataString(mode) + "?id=" + Uri.EscapeDataString(id) + query, null, result => {
			if (result == null) handler.ScoreboardLoadFail();
			else handler.ScoreboardLoadSuccess(result.scores, result.page);
		});
	}

	public static IEnumerator ResetScores(string id) {
		return Send("DELETE", "/scores?id=" + Uri.EscapeDataString(id), null, null);
	}

	// Runs one request, then hands the page it answered (null on failure) to done.
	private static IEnumerator Send(string method, string path, string body, Action<ScorePage> done) {
		if (string.IsNullOrEmpty(BaseUrl)) {
			Debug.LogWarning("Scoreboard: no server address (SCOREBOARD_URL)");
			done?.Invoke(null);
			yield break;
		}

		string url = BaseUrl.TrimEnd('/') + path;
		// POST and GET are matched by name; any other method is sent as DELETE.
		using var request = method == "POST" ? UnityWebRequest.Post(url, body, "application/json")
			: method == "GET" ? UnityWebRequest.Get(url) : UnityWebRequest.Delete(url);
		request.timeout = _Timeout;
		yield return request.SendWebRequest();

		ScorePage result = null;
		if (request.result != UnityWebRequest.Result.Success) {
			Debug.LogWarning("Scoreboard: " + method + " " + url + " failed: " + request.error);
		} else if (done != null) {
			try {
				result = JsonUtility.FromJson<ScorePage>(request.downloadHandler.text);
				// A page without a scores list gets an empty array, so handlers never see null
				// scores.
				if (result != null && result.scores == null) result.scores = new HighScore[0];
			} catch (Exception e) {
				Debug.LogWarning("Scoreboard: bad answer from " + url + ": " + e.Message);
			}
		}
		// Runs on failure too, with null, so handlers always hear back. ResetScores passes no
		// callback, so nothing runs for it.
		done?.Invoke(result);
	}

}

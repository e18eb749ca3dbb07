/*
 * Web requests as coroutines: each hands the error (empty on success) and the finished request
 * to its callback. Post sends its body as JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class NetworkController
{
	public static IEnumerator Get(string url, Action<string, WWW> callback)
	{
		WWW www = new WWW(url);
		yield return www;
		callback(www.error, www);
	}

	public static IEnumerator Post(string url, string json, Action<string, WWW> callback)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");
		WWW www = new WWW(url, Encoding.UTF8.GetBytes(json), headers);
		yield return www;
		callback(www.error, www);
	}
}

/*
 * Runs the login screen. A guest or Facebook sign-in builds a JSON login document from the auth
 * details, profile, device info and an IP-based location. That document is posted to the login
 * endpoint, the user's picture is fetched, and the resulting user is handed to the home screen.
 * Results pass between steps through nested callbacks and coroutines, so code after each call runs
 * before the network work finishes. Opened must run first, since it finds the home screen that
 * later actions use.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;

public class LoginScreenController : CanvasController {

	private LocationService ls;
	private HomeScreenController homeScreen;

	public override void Opened(){
		base.Opened ();
		// The home screen is looked up by object name, so the offline and login paths depend on a
		// scene object called HomeScreen.
		homeScreen = (HomeScreenController) GameObject.Find("HomeScreen").GetComponent<HomeScreenController> ();
		Facebook.Unity.FB.Init();
	}

	public void PlayOfflineAction(){
		NavigationController.Push (homeScreen.offlineScreen);
	}

	public void FBLoginAction(){
		FBLogin ();
	}

	public void FBLogin(){
		if (!Util.isNetworkReachable ()) {
			ShowAlert ("No Internet Connection", "Make sure your device is connected to the internet.", "OKAY", NeutralPopupAction);
			return;
		}

		var perms = new List<string>() {"public_profile", "email"};
		// A null result or a non-empty Error goes to the else branch. A cancelled dialog only
		// shows an alert. Any other result goes on to fetch the profile.
		Facebook.Unity.FB.LogInWithReadPermissions (perms, delegate(Facebook.Unity.ILoginResult loginResult){
			if(loginResult != null && string.IsNullOrEmpty(loginResult.Error)) {
				if (loginResult.Cancelled) {
					ShowAlert ("FB Login Cancelled", "Login with FB to play Carrom Stars with your friends.", "OKAY", NeutralPopupAction);
					return;
				}

				ShowLoading (string.Empty);
				Facebook.Unity.FB.API("me?fields=id,name,email",Facebook.Unity.HttpMethod.GET,delegate(Facebook.Unity.IGraphResult infoResult) {
					if (!string.IsNullOrEmpty(infoResult.Error)) {
						HideLoading();
						ShowAlert ("FB Login Error", infoResult.Error, "OKAY", NeutralPopupAction);
						return;
					}
					// The email is missing when the user declined it or has none.
					object email;
					infoResult.ResultDictionary.TryGetValue("email", out email);
					var auth = new Dictionary<string, string>(){
						{ "gateway", "facebook" },
						{ "accessToken", loginResult.AccessToken.TokenString },
						{ "userId", loginResult.AccessToken.UserId }
					};

					// A missing email is sent as an empty string. The loading indicator is hidden
					// once the document is built, before the login post starts.
					CreateLoginDoc (auth, infoResult.ResultDictionary["name"].ToString (), email == null ? string.Empty : email.ToString (), delegate(string json) {
						HideLoading();
						Login(json);
					});
				});
			}
			else {
				string errMessage = string.Empty;
				if (loginResult != null) {
					errMessage = loginResult.Error;
				}
				ShowAlert ("FB Login Error", errMessage, "OKAY", NeutralPopupAction);
			}

		});
	}

	/// <summary>
	/// The document is assembled only after the location request answers. The auth entries pass
	/// through unchanged under "auth".
	/// </summary>
	private void CreateLoginDoc(Dictionary<string,string> auth, string name, string email, Action<string> callback){
		Dictionary<string, object> device = new Dictionary<string, object> () {
			{ "deviceId", SystemInfo.deviceUniqueIdentifier },
			{ "deviceName", SystemInfo.deviceName },
			{ "deviceModel", SystemInfo.deviceModel },
			{ "deviceType", SystemInfo.deviceType}
		};
		
		var metadata = new Dictionary<string,object> (){
			{"name", name},
			{"email", email},
			{"device", device}
		};

		StartCoroutine(GetUserLocation(delegate(Dictionary<string,object> location) {
			// GetUserLocation passes a dictionary on every path, so "location" is always added. It
			// is empty when the lookup reports a non-success status.
			if (location != null) {
				metadata.Add ("location", location);
			}

			var data = new Dictionary<string, object> () {
				{ "auth", auth},
				{"metadata", metadata}
			};

			callback(Facebook.MiniJSON.Json.Serialize(data));
		}));
	}
	
	public void GuestLoginAction(){
		if (!Util.isNetworkReachable ()) {
			ShowAlert ("No Internet Connection", "Make sure your device is connected to the internet.", "OKAY", NeutralPopupAction);
			return;
		}

		ShowLoading (string.Empty);

		var auth = new Dictionary<string, string>(){
			{ "gateway", "guest" }
		};

		// Guests send an empty name and email. The loading indicator stays up until Login shows an
		// error or SaveUserInfo runs.
		CreateLoginDoc (auth, string.Empty, string.Empty, delegate(string json) {
			Login(json);
		});
		
	}

	/// <summary>
	/// The response needs an integer "status". A status of 0 shows "message" as an alert; any other
	/// status builds the User from "data". If the picture download fails, the user is still saved,
	/// just without a texture.
	/// </summary>
	public void Login(string json){
		StartCoroutine (NetworkController.Post (Globals.LOGIN_URL, json, delegate(string err, WWW result) {
			if(!String.IsNullOrEmpty(err)){
				ShowAlert ("Connection Error", err, "OKAY", NeutralPopupAction);
				HideLoading ();
				return;
			}

			var dict = Facebook.MiniJSON.Json.Deserialize (result.text) as Dictionary<string, object>;
			int status = Int32.Parse (dict ["status"].ToString ());
			if (status == 0) {
				ShowAlert ("Login Error", dict ["message"].ToString (), "OKAY", NeutralPopupAction);
				HideLoading ();
				return;
			}

			var data = dict ["data"] as Dictionary<string, object>;
			var user = new User (data);

			StartCoroutine(NetworkController.Get(user.dpUrl, delegate(string err1, WWW dpResult) {
				if (String.IsNullOrEmpty (err1)) {
					user.SetDp(dpResult.texture);
				}

				SaveUserInfo(user);
			}));
		}));
	}

	/// <summary>
	/// The user is stored and the home screen updated before the login screen is popped off the
	/// navigation stack.
	/// </summary>
	private void SaveUserInfo(User user){
		HideLoading ();
		Util.SaveCurrentUser (user);
		homeScreen.SetUserInfo (user);
		homeScreen.FetchInfos ();
		homeScreen.LoggedIn ();
		NavigationController.Pop ();
	}

	/// <summary>
	/// The coroutine only starts the inner request and yields once, so the result arrives through
	/// the callback. A request error gives coordinates of 0 and 0.
	/// </summary>
	IEnumerator GetUserLocation(Action<Dictionary<string, object>> callback){
		StartCoroutine (NetworkController.Get (Globals.IP_API_URL, delegate(string err, WWW result) {
			var dict = new Dictionary<string, object> ();
			if ( !String.IsNullOrEmpty (err) ) {
				dict.Add ("latitude", 0);
				dict.Add ("longitude", 0);
			} else {
				var data = Facebook.MiniJSON.Json.Deserialize (result.text) as Dictionary<string, object>;
				if (data ["status"].ToString () == "success") {
					dict.Add ("latitude", data ["lat"]);
					dict.Add ("longitude", data ["lon"]);
				}
			}
			callback(dict);
		}));
		yield return null;
	}

}

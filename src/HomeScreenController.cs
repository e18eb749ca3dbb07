/*
 * The menu's home screen. At start it asks for a login when no user is saved, else it shows the
 * saved user, fetches the config and shows the parts that need an account. Its buttons open the
 * other screens: offline play, online matchmaking, the profile, share and earn, the tutorial.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HomeScreenController : CanvasController
{
	public OfflineScreenController offlineScreen;
	public LoginScreenController loginScreen;
	public MatchMakingScreenController matchMakingScreen;
	public ProfileScreenController profileScreen;

	protected override void Start()
	{
		base.Start();

		User user = Util.GetCurrentUser();
		if (string.IsNullOrEmpty(user.id))
		{
			NavigationController.Push(loginScreen);
			return;
		}

		SetUserInfo(user);
		FetchInfos();
		LoggedIn();
	}

	public void SetUserInfo(User user)
	{
		Transform account = transform.Find("Account");
		account.Find("UserName").GetComponent<Text>().text = user.name;
		account.Find("UserGold").GetComponent<Text>().text = Util.FormatNumber(user.gold);
		account.Find("UserLevel").GetComponent<Text>().text = user.level.ToString();
		account.Find("Dp").GetComponent<Image>().sprite = user.GetDp();
	}

	public void FetchInfos()
	{
		StartCoroutine(NetworkController.Get(Globals.CONFIG_URL, (err, result) =>
		{
			if (!string.IsNullOrEmpty(err))
			{
				Debug.Log("Fetch config error = " + err);
				return;
			}

			Response response = JsonConvert.DeserializeObject<Response>(result.text);
			if (response.status != 0)
			{
				PlayerPrefs.SetString(Util.CONFIG_KEY, response.data);
			}
		}));
	}

	public void LoggedIn()
	{
		transform.Find("Account").gameObject.SetActive(true);
	}

	public void PlayOfflineAction()
	{
		NavigationController.Push(offlineScreen);
	}

	public void PlayOnlineAction()
	{
		NavigationController.Push(matchMakingScreen);
		matchMakingScreen.StartMatchConfig(2);
	}

	public void ProfileAction()
	{
		NavigationController.Push(profileScreen);
		profileScreen.SetUserInfo(Util.GetCurrentUser());
	}

	public void ShareAndEarnAction()
	{
		ShareAndEarnPopupController popup = Spawn("Prefabs/ShareAndEarnPopup", Vector3.zero, default(Quaternion), "ShareAndEarnPopup").GetComponent<ShareAndEarnPopupController>();
		popup.transform.SetParent(transform, false);
		ShowPopup(popup);
	}

	public void TutorialAction()
	{
		SceneManager.LoadScene("Tutorial");
	}
}

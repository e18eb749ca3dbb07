/*
 * The engine's part of the start (stand-in, not the scenes' art): the scenes Menu, Game and
 * Tutorial and the prefabs, built in code with only the objects the scripts look up by name or tag
 * or hold as references, and the labels that make `show` read as the screen. All else is a blank
 * placeholder that the engine stand-in makes on lookup.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scenes are built by code at load rather than read from scene files. Many lookups here run on
/// objects that were just made and have no children: Find on a new canvas or coin, GetChild on the
/// new BG, and Find calls whose result is never used. In Unity these would give null or throw. This
/// build relies on the engine's lookup returning an object for each of them.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		Engine.RegisterScene(Globals.MENU, Menu);
		Engine.RegisterScene(Globals.GAME, Game);
		Engine.RegisterScene("Tutorial", Tutorial);

		Engine.RegisterPrefab("Prefabs/MatchController", () => Prefab<MatchController>("MatchController"));
		Engine.RegisterPrefab("Prefabs/OnlineMatchController", () => Prefab<OnlineMatchController>("OnlineMatchController"));
		Engine.RegisterPrefab("Prefabs/Striker", Striker<StrikerController>);
		Engine.RegisterPrefab("Prefabs/BotStriker", Striker<BotStrikerController>);
		Engine.RegisterPrefab("Prefabs/TutorialStriker", Striker<TutorialStrikerController>);
		Engine.RegisterPrefab("Prefabs/Scanner", Scanner);
		Engine.RegisterPrefab("Prefabs/LoadingScreen", () => Popup<LoadingScreenController>("LoadingScreen"));
		Engine.RegisterPrefab("Prefabs/PopupScreen", () => Popup<PopupController>("PopupScreen"));
		Engine.RegisterPrefab("Prefabs/ShareAndEarnPopup", ShareAndEarnPopup);
	}

	static GameObject Obj(string name, Transform parent = null, string tag = "Untagged")
	{
		GameObject go = new GameObject(name) { tag = tag };
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	static Transform Label(Transform parent, string path, string text)
	{
		Transform t = parent.Find(path);
		t.GetComponent<Text>().text = text;
		return t;
	}

	static void Hidden(Transform t, bool inactive)
	{
		t.localScale = Vector3.zero;
		t.GetComponent<CanvasGroup>().alpha = 0f;
		if (inactive) t.gameObject.SetActive(false);
	}

	static T Screen<T>(Transform canvas, string name, string title) where T : CanvasController
	{
		GameObject go = Obj(name, canvas);
		Label(go.transform, "Title", title);
		Hidden(go.transform, true);
		return go.AddComponent<T>();
	}

	static GameObject Prefab<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.AddComponent<T>();
		return go;
	}

	static GameObject Popup<T>(string name) where T : CanvasController
	{
		GameObject go = Prefab<T>(name);
		Hidden(go.transform, false);
		return go;
	}

	static GameObject ShareAndEarnPopup()
	{
		GameObject popup = Popup<ShareAndEarnPopupController>("ShareAndEarnPopup");
		Label(popup.transform, "Title", "Share and Earn");
		Label(popup.transform, "FbButton/Label", "Share on Facebook");
		Label(popup.transform, "ShareButton/Label", "Share");
		popup.GetComponent<ShareAndEarnPopupController>().shareImage = new Texture2D(512, 512);
		return popup;
	}

	static void MainCamera()
	{
		GameObject cam = Obj("Main Camera", null, "MainCamera");
		cam.transform.position = new Vector3(0f, 0f, -10f);
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraController>();
	}

	static void Menu()
	{
		MainCamera();
		Transform canvas = Obj("Canvas").transform;

		GameObject home = Obj("HomeScreen", canvas);
		Label(home.transform, "Title", "Home");
		Label(home.transform, "PlayOfflineButton/Label", "Play Offline");
		Label(home.transform, "TutorialButton/Label", "How to Play");
		Transform account = home.transform.Find("Account");
		Label(account, "PlayOnlineButton/Label", "Play Online");
		Label(account, "ProfileButton/Label", "Profile");
		Label(account, "ShareAndEarnButton/Label", "Share and Earn");
		account.gameObject.SetActive(false);

		LoginScreenController login = Screen<LoginScreenController>(canvas, "LoginScreen", "Login");
		Label(login.transform, "GuestButton/Label", "Play as Guest");
		Label(login.transform, "FacebookButton/Label", "Login with Facebook");
		Label(login.transform, "PlayOfflineButton/Label", "Play Offline");

		OfflineScreenController offline = Screen<OfflineScreenController>(canvas, "OfflineScreen", "Play Offline");
		Transform config = offline.transform.Find("Config");
		Label(config, "ModeConfig/Bot/Label", "Bot");
		Label(config, "ModeConfig/Local/Label", "Local");
		Label(config, "MatchTypeConfig/FreestyleButton/Label", "Freestyle");
		Label(config, "MatchTypeConfig/ProfessionalButton/Label", "Professional");
		Label(config, "PlayersConfig/2p/Label", "2 Players");
		Label(config, "PlayersConfig/4p/Label", "4 Players");
		Label(config, "PlayersConfig/3p/Label", "3 Players");
		Label(offline.transform, "StartButton/Label", "Play");

		MatchMakingScreenController matchMaking = Screen<MatchMakingScreenController>(canvas, "MatchMakingScreen", "Play Online");
		Label(matchMaking.transform, "StartButton/Label", "Start");
		Label(matchMaking.transform, "MatchTypeSelector/FreestyleButton/Label", "Freestyle");
		Label(matchMaking.transform, "MatchTypeSelector/ProfessionalButton/Label", "Professional");
		Transform maker = matchMaking.transform.Find("Config/MatchMaker");
		for (int i = 0; i < 2; i++) {
			RectTransform user = (RectTransform)maker.Find("User" + i);
			user.anchoredPosition = new Vector2(i == 0 ? -300f : 300f, 0f);
			for (int j = 0; j < 3; j++) ((RectTransform)user.Find("CoinsBg/GoldCoins").GetChild(j)).anchoredPosition = new Vector2(j * 20f, 40f);
		}
		matchMaking.transform.Find("RulesDialog").localScale = Vector3.zero;

		ProfileScreenController profile = Screen<ProfileScreenController>(canvas, "ProfileScreen", "Profile");

		HomeScreenController homeScreen = home.AddComponent<HomeScreenController>();
		homeScreen.loginScreen = login;
		homeScreen.offlineScreen = offline;
		homeScreen.matchMakingScreen = matchMaking;
		homeScreen.profileScreen = profile;

		Obj("SmartfoxManager").AddComponent<SmartfoxManager>();
	}

	static void Game()
	{
		MainCamera();
		Transform canvas = Obj("Canvas").transform;
		Transform players = canvas.Find("Mobile/PlayersInfo");
		for (int i = 0; i < 4; i++) {
			Transform p = players.Find(i.ToString());
			Label(p, "ScoreBoard/Score", "0");
			p.Find("Dp/Left").localScale = Vector3.zero;
		}
		canvas.Find("TopBar/Title");
		canvas.Find("MessageBox/Msg").parent.localScale = new Vector3(1f, 0f, 1f);

		Transform win = canvas.Find("WinScreen");
		Transform showOff = win.Find("Config/TopShowOff");
		Label(showOff, "Won", "You Won!").gameObject.SetActive(false);
		Label(showOff, "Lost", "You Lost!").gameObject.SetActive(false);
		Label(showOff, "Draw/Icon", string.Empty);
		Label(showOff, "Draw/Text", "Well Played!").parent.gameObject.SetActive(false);
		Label(win, "Config/ShareButton/Label", "Share").parent.gameObject.SetActive(false);
		Label(win, "Config/LobbyButton/Label", "Lobby");
		Label(win, "Config/RematchButton/Label", "Rematch");
		win.gameObject.SetActive(false);
		canvas.Find("RulesDialog").localScale = Vector3.zero;
		canvas.gameObject.AddComponent<MatchScreenController>();

		Transform bg = Obj("BG").transform;
		for (int i = 0; i < 4; i++) bg.GetChild(i).GetComponent<Image>();

		Board();
	}

	static void Tutorial()
	{
		MainCamera();
		GameObject canvas = Obj("Canvas");
		Label(canvas.transform, "TutorialBg/TutorialText", string.Empty);
		Obj("Hand").AddComponent<SpriteRenderer>();
		MatchController mc = Obj("MC").AddComponent<MatchController>();
		mc.bc = Board();
		canvas.AddComponent<TutorialScreenController>();
	}

	static BoardController Board()
	{
		GameObject board = Obj("Board");
		Transform coins = Obj("Coins", board.transform).transform;
		Coin(coins, "Queen", CoinController.CoinType.QUEEN, 50, Vector3.zero);
		// Two rings around the queen, light and dark taking turns: 6 coins, then 12.
		for (int i = 0; i < 18; i++) {
			bool inner = i < 6;
			float angle = (inner ? i * 60f : (i - 6) * 30f + 15f) * Mathf.Deg2Rad;
			float radius = inner ? 0.66f : 1.3f;
			CoinController.CoinType type = i % 2 == 0 ? CoinController.CoinType.LIGHT : CoinController.CoinType.DARK;
			string name = (type == CoinController.CoinType.LIGHT ? "Light" : "Dark") + i / 2;
			Coin(coins, name, type, type == CoinController.CoinType.LIGHT ? 20 : 10, new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f));
		}

		// The pockets' pivot is half a unit up and left of their centre, which HoleController adds back.
		for (int i = 0; i < 4; i++) {
			GameObject hole = Obj("Hole" + i, board.transform, "Hole");
			Vector3 centre = new Vector3(i % 3 == 0 ? -3.9f : 3.9f, i < 2 ? 3.9f : -3.9f, 0f);
			hole.transform.position = centre + new Vector3(-0.5f, 0.5f, 0f);
			CircleCollider2D trigger = hole.AddComponent<CircleCollider2D>();
			trigger.isTrigger = true;
			trigger.radius = 0.45f;
			trigger.offset = new Vector2(0.5f, -0.5f);
			hole.transform.Find("HoleBase").gameObject.AddComponent<EdgeCollider2D>();
			hole.AddComponent<HoleController>();
		}

		// The walls, and the rack markers of sides 0-3 outside the edges, turn with the camera.
		GameObject sides = Obj("Sides", board.transform);
		Vector3[] rack = { new Vector3(0f, -4.9f, 0f), new Vector3(4.9f, 0f, 0f), new Vector3(0f, 4.9f, 0f), new Vector3(-4.9f, 0f, 0f) };
		for (int i = 0; i < 4; i++) {
			Obj(i.ToString(), sides.transform).transform.localPosition = rack[i];
			BoxCollider2D wall = sides.AddComponent<BoxCollider2D>();
			wall.offset = (Vector2)rack[i] * (4.5f / 4.9f);
			wall.size = i % 2 == 0 ? new Vector2(9.6f, 0.6f) : new Vector2(0.6f, 9.6f);
		}
		ShadowController sidesShadow = sides.AddComponent<ShadowController>();
		sidesShadow.isStatic = true;
		sidesShadow.followCameraRotation = true;
		ShadowController shadow = Obj("Shadow", board.transform).AddComponent<ShadowController>();
		shadow.isStatic = true;
		shadow.distance = 0.05f;
		board.transform.Find("Base/BoardBaseDepth");
		return board.AddComponent<BoardController>();
	}

	static void Coin(Transform parent, string name, CoinController.CoinType type, int value, Vector3 position)
	{
		GameObject go = Obj(name, parent, "Coin");
		go.transform.localPosition = position;
		go.AddComponent<CircleCollider2D>().radius = 0.32f;
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<SpriteRenderer>().sortingOrder = 10;
		go.transform.Find("Shadow").gameObject.AddComponent<ShadowController>().distance = 0.05f;
		go.transform.Find("Highlight").gameObject.SetActive(false);
		CoinController coin = go.AddComponent<CoinController>();
		coin.coinType = type;
		coin.scoreValue = value;
	}

	static GameObject Striker<T>() where T : StrikerController
	{
		GameObject go = new GameObject("Striker") { tag = "Coin" };
		go.AddComponent<CircleCollider2D>().radius = 0.42f;
		go.AddComponent<Rigidbody2D>().mass = 10f;
		go.AddComponent<SpriteRenderer>().sortingOrder = 20;
		go.transform.Find("Glow").gameObject.tag = "Glow";
		go.AddComponent<T>();
		return go;
	}

	static GameObject Scanner()
	{
		GameObject go = new GameObject("Scanner") { tag = "Scanner" };
		CircleCollider2D trigger = go.AddComponent<CircleCollider2D>();
		trigger.isTrigger = true;
		trigger.radius = 0.42f;
		go.AddComponent<Rigidbody2D>().isKinematic = true;
		go.AddComponent<ScannerController>();
		return go;
	}
}

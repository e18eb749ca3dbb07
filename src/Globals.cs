/*
 * Constants of the game: scene names, team colours, the striker line of each side (0 down,
 * 1 right, 2 up, 3 left) with its camera angle, sprite paths, the rules texts, and the web
 * addresses, all on one base address that points at this machine.
 */
using UnityEngine;

/// <summary>
/// Only constants and one computed property; nothing here changes at run time.
/// </summary>
public static class Globals
{
	public const string GAME = "Game";
	public const string MENU = "Menu";

	/// <summary>
	/// Four entries, so any index outside 0 to 3 throws IndexOutOfRangeException.
	/// </summary>
	public static readonly Color[] TEAM_COLORS = {
		new Color(0.91f, 0.3f, 0.24f),
		new Color(0.18f, 0.8f, 0.44f),
		new Color(0.2f, 0.6f, 0.86f),
		new Color(0.95f, 0.77f, 0.06f)
	};

	/// <summary>
	/// Each line point lies 3.4 units from the centre on its axis. CoinController.CheckFoul
	/// projects a coin's offset from its side's line point onto that point's direction from the
	/// centre: for a line point of (0,-3.4), a coin at (0,-3.6) gives 0.2, above zero, so it is on
	/// foul; one at (0,-3.0) gives -0.4 and is not.
	/// </summary>
	public static readonly Vector3 SIDE_DOWN_POS = new Vector3(0f, -3.4f, 0f);
	public static readonly Vector3 SIDE_RIGHT_POS = new Vector3(3.4f, 0f, 0f);
	public static readonly Vector3 SIDE_UP_POS = new Vector3(0f, 3.4f, 0f);
	public static readonly Vector3 SIDE_LEFT_POS = new Vector3(-3.4f, 0f, 0f);

	/// <summary>
	/// Each angle is 90 degrees times the side's place in the down, right, up, left order of the
	/// positions above.
	/// </summary>
	public const float SIDE_DOWN_ROT_Z = 0f;
	public const float SIDE_RIGHT_ROT_Z = 90f;
	public const float SIDE_UP_ROT_Z = 180f;
	public const float SIDE_LEFT_ROT_Z = 270f;

	public static readonly Color FOUL_COLOR = Color.red;

	/// <summary>
	/// Paths inside a Resources folder, without extension, as Util.LoadSprite takes them.
	/// </summary>
	public const string SILVER_GREEN_BUTTON = "2D/UI/SilverGreenButton";
	public const string SILVER_GREEN_BUTTON_UNSELECTED = "2D/UI/SilverGreenButtonUnselected";

	public const string FREESTYLE_RULES = "Pocket any coin to score: a light one 20, a dark one 10, the queen 50. Pocketing keeps your turn.\n\n"
		+ "The queen must be covered: pocket a coin right after it, or it goes back to the centre.\n\n"
		+ "Fouls: pocketing the striker, hitting a coin on the foul line first, or hitting another coin first when only the last cover is left. A foul puts a coin back on the board.\n\n"
		+ "When the board is empty the highest score wins.";

	public const string PROFESSIONAL_RULES = "Pocket coins of your own colour to keep your turn; a coin of the other colour goes to the next player.\n\n"
		+ "The queen must be covered by a coin of your colour pocketed right after it, or it goes back to the centre.\n\n"
		+ "Fouls: pocketing the striker, hitting a coin on the foul line first, or hitting another coin first when only the last cover is left. A foul returns one of your coins to the board.\n\n"
		+ "The first to pocket all coins of their colour wins.";

	public static string IMAGES_URL
	{
		// A folder path, not a web address; it ends in a slash so a file name can be appended
		// directly.
		get { return Application.persistentDataPath + "/Images/"; }
	}

	/// <summary>
	/// The other addresses are joined to this one at compile time; the trailing slash here is why
	/// their paths start without one.
	/// </summary>
	public const string BASE_URL = "http://localhost:8642/";
	public const string LOGIN_URL = BASE_URL + "login";
	public const string CONFIG_URL = BASE_URL + "config";
	public const string USER_GOLD_ADD_URL = BASE_URL + "user/gold/add";
	public const string USER_XP_ADD_URL = BASE_URL + "user/xp/add";
	public const string SHARED_URL = BASE_URL + "user/shared";
	public const string IP_API_URL = BASE_URL + "ip";
	public const string COUNTRY_FLAGS_API_URL = BASE_URL + "flags/";
}

/*
 * Holds the board's coins, queen and pockets, found by tag when the component wakes, and answers
 * layout queries for four player sides numbered 0 to 3 (down, right, up and left, going by the
 * constants it uses). The camera pose, the side corners and the per-side coin slots all key off
 * that side index. ResetView applies the active player's side to the camera, relabels the side
 * markers and refreshes the shadows. The class also spawns scanners to find free spots, filters
 * coins by their out and pocketed flags, plays hit and break sounds through a platform-specific
 * audio path, and switches physics on every coin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoardController : AGController
{
	private void Awake()
	{
		this.mc = (UnityEngine.Object.FindObjectOfType(typeof(MatchController)) as MatchController);
		this.holes = new List<HoleController>();
		this.coins = new List<CoinController>();
		GameObject[] coinObjects = GameObject.FindGameObjectsWithTag("Coin");
		for (int i = 0; i < coinObjects.Length; i++)
		{
			this.coins.Add(coinObjects[i].GetComponent<CoinController>());
			// Index i matches between the array and the list because one coin is added per array
			// entry; if several coins are queens, the last one found wins.
			if (this.coins[i].coinType == CoinController.CoinType.QUEEN)
			{
				this.queen = this.coins[i];
			}
		}
		GameObject[] holeObjects = GameObject.FindGameObjectsWithTag("Hole");
		for (int j = 0; j < holeObjects.Length; j++)
		{
			this.holes.Add(holeObjects[j].GetComponent<HoleController>());
		}
		this.boardSides = base.transform.Find("Sides").GetComponent<ShadowController>();
		this.shadow = base.transform.Find("Shadow").GetComponent<ShadowController>();
		// This must run after mc is found, because the Android path adds its audio manager to the
		// match controller's object.
		this.AddAudioSources();
	}

	private void RandomRotateCoins()
	{
		Transform coinsParent = base.transform.Find("Coins");
		// Turns the Coins parent by a tiny random angle of 0.01 to 0.1 degrees about z.
		coinsParent.Rotate(new Vector3(0f, 0f, UnityEngine.Random.Range(0.01f, 0.1f)));
	}

	public Vector3 GetPositionForSide(int side)
	{
		Vector3 result = Vector3.zero;
		if (side == Player.Side.BOTTOM)
		{
			result = Globals.SIDE_DOWN_POS;
		}
		else if (side == Player.Side.RIGHT)
		{
			result = Globals.SIDE_RIGHT_POS;
		}
		else if (side == Player.Side.TOP)
		{
			result = Globals.SIDE_UP_POS;
		}
		else if (side == Player.Side.LEFT)
		{
			result = Globals.SIDE_LEFT_POS;
		}
		return result;
	}

	public Vector3 GetBoardPositionForCoin(int side, int currCoins)
	{
		// Reads y for sides 0 and 2, and x for sides 1 and 3, from the marker child named after
		// the side; Find returns null for an unknown name, so an index outside 0 to 3 throws here.
		Vector3 position = this.boardSides.transform.Find(side.ToString()).position;
		float slotSpacing = 0.65f;
		float offset = currCoins * slotSpacing;
		// Slots are spaced 0.65 apart from the start corner. Counts of 10 and above restart from
		// zero with a half-step offset, landing between the earlier slots. For example, on side 0
		// a count of 3 gives x = -2.9 + 1.95 = -0.95, and a count of 12 gives 2 * 0.65 + 0.325 =
		// 1.625, so x = -1.275.
		if (currCoins > 9)
		{
			currCoins -= 10;
			offset = currCoins * slotSpacing;
			offset += slotSpacing * 0.5f;
		}
		Vector3 startCornerForSide = this.GetStartCornerForSide(side);
		if (side == Player.Side.BOTTOM)
		{
			position.x = startCornerForSide.x + offset;
		}
		else if (side == Player.Side.RIGHT)
		{
			position.y = startCornerForSide.y + offset;
		}
		else if (side == Player.Side.TOP)
		{
			position.x = startCornerForSide.x + offset;
		}
		else if (side == Player.Side.LEFT)
		{
			position.y = startCornerForSide.y + offset;
		}
		return position;
	}

	public Vector3 GetStartCornerForSide(int side)
	{
		Vector3 result = Vector3.zero;
		if (side == Player.Side.BOTTOM)
		{
			result = new Vector3(-2.9f, -3.4f, 0f);
		}
		else if (side == Player.Side.RIGHT)
		{
			result = new Vector3(3.4f, -2.9f, 0f);
		}
		else if (side == Player.Side.TOP)
		{
			result = new Vector3(-2.9f, 3.4f, 0f);
		}
		else if (side == Player.Side.LEFT)
		{
			result = new Vector3(-3.4f, -2.9f, 0f);
		}
		return result;
	}

	public Vector3 GetEndCornerForSide(int side)
	{
		Vector3 result = Vector3.zero;
		if (side == Player.Side.BOTTOM)
		{
			result = new Vector3(2.9f, -3.4f, 0f);
		}
		else if (side == Player.Side.RIGHT)
		{
			result = new Vector3(3.4f, 2.9f, 0f);
		}
		else if (side == Player.Side.TOP)
		{
			result = new Vector3(2.9f, 3.4f, 0f);
		}
		else if (side == Player.Side.LEFT)
		{
			result = new Vector3(-3.4f, 2.9f, 0f);
		}
		return result;
	}

	public Quaternion GetCameraRotationForSide(int side)
	{
		Quaternion result = default(Quaternion);
		if (side == Player.Side.BOTTOM)
		{
			result.eulerAngles = new Vector3(0f, 0f, Globals.SIDE_DOWN_ROT_Z);
		}
		else if (side == Player.Side.RIGHT)
		{
			result.eulerAngles = new Vector3(0f, 0f, Globals.SIDE_RIGHT_ROT_Z);
		}
		else if (side == Player.Side.TOP)
		{
			result.eulerAngles = new Vector3(0f, 0f, Globals.SIDE_UP_ROT_Z);
		}
		else if (side == Player.Side.LEFT)
		{
			result.eulerAngles = new Vector3(0f, 0f, Globals.SIDE_LEFT_ROT_Z);
		}
		return result;
	}

	public Vector3 GetCameraPositionForSide(int side)
	{
		Vector3 result = default(Vector3);
		// Both branches give 1, so the camera is offset one unit from the centre on every
		// platform.
		float offset = Util.isMobile() ? 1f : 1f;
		if (side == Player.Side.BOTTOM)
		{
			result = new Vector3(0f, offset, 0f);
		}
		else if (side == Player.Side.RIGHT)
		{
			result = new Vector3(-offset, 0f, 0f);
		}
		else if (side == Player.Side.TOP)
		{
			result = new Vector3(0f, -offset, 0f);
		}
		else if (side == Player.Side.LEFT)
		{
			result = new Vector3(offset, 0f, 0f);
		}
		// A z of -10 keeps the camera in front of the board, which lies on the z = 0 plane.
		result.z = -10f;
		return result;
	}

	public void FindFreePositionInCenter(Action<Vector3> callback)
	{
		// Every call spawns a fresh Scanner instance, and the position reaches the callback
		// whenever that scanner reports it.
		ScannerController scanner = this.Spawn("Prefabs/Scanner", Vector3.zero, default(Quaternion), "Scanner").GetComponent<ScannerController>();
		scanner.mc = this.mc;
		scanner.GetFreePositionInCenter(delegate(Vector3 pos)
		{
			callback(pos);
		});
	}

	public void FindFreePositionOnSide(int side, Action<Vector3> callback)
	{
		ScannerController scanner = this.Spawn("Prefabs/Scanner", Vector3.zero, default(Quaternion), "Scanner").GetComponent<ScannerController>();
		scanner.mc = this.mc;
		scanner.GetFreePositionOnSide(side, delegate(Vector3 pos)
		{
			callback(pos);
		});
	}

	public List<HoleController> GetAllHoles()
	{
		return this.holes;
	}

	public List<CoinController> GetOnBoardCoins()
	{
		List<CoinController> list = new List<CoinController>();
		for (int i = 0; i < this.coins.Count; i++)
		{
			if (!this.coins[i].isOut)
			{
				list.Add(this.coins[i]);
			}
		}
		return list;
	}

	public List<CoinController> GetUnpocketedOnBoardCoins()
	{
		List<CoinController> onBoardCoins = this.GetOnBoardCoins();
		for (int i = 0; i < onBoardCoins.Count; i++)
		{
			if (onBoardCoins[i].isPocketed)
			{
				// Decrementing i makes the loop re-check the element that RemoveAt shifted into
				// slot i, so adjacent pocketed coins are not skipped.
				onBoardCoins.RemoveAt(i);
				i--;
			}
		}
		return onBoardCoins;
	}

	public List<CoinController> GetOutOfBoardCoins()
	{
		List<CoinController> list = new List<CoinController>();
		for (int i = 0; i < this.coins.Count; i++)
		{
			if (this.coins[i].isOut)
			{
				list.Add(this.coins[i]);
			}
		}
		return list;
	}

	public CoinController FindCoinByName(string name)
	{
		// The first coin with a matching object name is returned, or null if none matches.
		CoinController result = null;
		for (int i = 0; i < this.coins.Count; i++)
		{
			if (this.coins[i].name == name)
			{
				result = this.coins[i];
				break;
			}
		}
		return result;
	}

	public void ResetHoles(bool resetCoinsHeld)
	{
		for (int i = 0; i < this.holes.Count; i++)
		{
			this.holes[i].Reset();
			if (resetCoinsHeld)
			{
				this.holes[i].ResetHeldCoins();
			}
		}
	}

	public void ResetView(Player p)
	{
		Vector3 cameraPositionForSide = this.GetCameraPositionForSide(p.side);
		Quaternion cameraRotationForSide = this.GetCameraRotationForSide(p.side);
		Camera.main.transform.rotation = cameraRotationForSide;
		Camera.main.transform.position = cameraPositionForSide;
		this.boardSides.UpdateShadow();
		// Child i of the side markers is renamed (i + side) mod 4. For side 1 the children become
		// 1, 2, 3, 0, so the marker that GetBoardPositionForCoin finds by name follows the rotated
		// view. This must run before any coin slots are requested for the new view.
		int sideCount = 4;
		int childIndex = 0;
		while (childIndex < sideCount)
		{
			Transform child = this.boardSides.transform.GetChild(childIndex);
			int markerSide = childIndex + p.side;
			if (markerSide >= sideCount)
			{
				markerSide -= sideCount;
			}
			child.name = markerSide.ToString();
			childIndex++;
		}
		Transform boardBaseDepth = base.transform.Find("Base").Find("BoardBaseDepth");
		boardBaseDepth.rotation = cameraRotationForSide;
		this.shadow.UpdateShadow();
		for (int i = 0; i < this.coins.Count; i++)
		{
			// Only coins whose shadow is marked static are refreshed; a Coins child without a
			// Shadow child would throw here.
			ShadowController coinShadow = this.coins[i].transform.Find("Shadow").GetComponent<ShadowController>();
			if (coinShadow.isStatic)
			{
				coinShadow.UpdateShadow();
			}
		}
		this.mc.msc.ResetView(p);
	}

	private void AddAudioSources()
	{
		// On Android, sounds go through a bypass source and are addressed by the integer ids that
		// Load returns. Elsewhere a single AudioSource plays clips loaded from Resources.
		if (Util.isAndroid())
		{
			this.bypassAudioSource = base.transform.gameObject.AddComponent<BypassAudioSource>();
			this.bypassAudioSource.m_bypassAudioManager = this.mc.gameObject.AddComponent<BypassAudioManager>();
			this.BREAK_MP3 = this.bypassAudioSource.Load("Break.mp3");
			this.HIT_MP3 = this.bypassAudioSource.Load("CoinHit.mp3");
			return;
		}
		this.audioSource = base.transform.gameObject.AddComponent<AudioSource>();
		this.audioSource.playOnAwake = false;
		this.audioSource.loop = false;
		this.hitAudioClip = Util.LoadAudioClip("Audio/CoinHit");
		this.breakAudioClip = Util.LoadAudioClip("Audio/Break");
		this.audioSource.clip = this.hitAudioClip;
	}

	private void PlayAudioSource(AudioClip clip, float vol)
	{
		// PlayOneShot lets hits overlap instead of cutting off a sound that is already playing.
		this.audioSource.PlayOneShot(clip, vol);
	}

	private void PlayBypassAudioSource(int soundId, float vol)
	{
		// The volume is set on the source before Play, so it applies to this sound.
		this.bypassAudioSource.m_volume = vol;
		this.bypassAudioSource.Play(soundId);
	}

	public void PlayHitAudio(float vol)
	{
		if (Util.isAndroid())
		{
			this.PlayBypassAudioSource(this.HIT_MP3, vol);
			return;
		}
		this.PlayAudioSource(this.hitAudioClip, vol);
	}

	public void PlayBreakAudio(float vol)
	{
		if (Util.isAndroid())
		{
			this.PlayBypassAudioSource(this.BREAK_MP3, vol);
			return;
		}
		this.PlayAudioSource(this.breakAudioClip, vol);
	}

	public void DisableAllCoinsPhysics()
	{
		for (int i = 0; i < this.coins.Count; i++)
		{
			this.coins[i].DisablePhysics();
		}
	}

	public void EnableAllCoinsPhysics()
	{
		for (int i = 0; i < this.coins.Count; i++)
		{
			this.coins[i].EnablePhysics();
		}
	}

	public List<CoinController> coins;

	public CoinController queen;

	public List<HoleController> holes;

	private MatchController mc;

	private ShadowController boardSides;

	private ShadowController shadow;

	private AudioSource audioSource;

	private BypassAudioSource bypassAudioSource;

	private AudioClip hitAudioClip;

	private AudioClip breakAudioClip;

	/// <summary>
	/// These ids are assigned only on Android.
	/// </summary>
	private int HIT_MP3;

	private int BREAK_MP3;
}

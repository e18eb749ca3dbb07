/*
 * One coin on the board, and the base of the strikers. It carries the coin's type and value and
 * its state in a turn (pocketed, collected to a player's rack, put back after a foul), moves it
 * as the rules say, and streams that state online: the active player's side sends it, the other
 * side keeps the last data received and eases the coin toward it.
 */
using System.Collections;
using Sfs2X.Entities.Data;
using UnityEngine;

public class CoinController : AGController
{
	public enum CoinType
	{
		LIGHT,
		DARK,
		QUEEN,
		STRIKER,
		NULL
	}

	public CoinType coinType;
	public int scoreValue;
	public bool isPocketed;
	public bool isOut;
	public bool onFoul;
	public bool inTransit;
	public int pocketOrder;
	public int collectOrder;
	public int collectedBy = -1;

	protected MatchController mc;
	protected Rigidbody2D rb;
	protected Collider2D col;
	protected SpriteRenderer sr;
	protected int srOrder;
	protected bool physicsEnabled;
	protected SFSObject lastReceivedStreamData;

	protected virtual void Awake()
	{
		mc = FindObjectOfType<MatchController>();
		rb = GetComponent<Rigidbody2D>();
		col = GetComponent<CircleCollider2D>();
		sr = GetComponent<SpriteRenderer>();
		srOrder = sr.sortingOrder;
		EnablePhysics();
	}

	protected virtual void Start()
	{
	}

	public virtual void Update()
	{
		if (mc != null && mc.ShouldReceive())
		{
			AnimateReceivedData();
		}
	}

	public virtual int Pocketed(int order)
	{
		isPocketed = true;
		pocketOrder = order;
		sr.sortingOrder = order;
		return order;
	}

	public virtual void Unpocket()
	{
		isPocketed = false;
		sr.sortingOrder = srOrder;
	}

	//takes the coin off the board to the player's rack slot
	public void Collect(Vector3 pos, Player player)
	{
		isOut = true;
		collectedBy = player.side;
		collectOrder = player.coins.IndexOf(this);
		DisablePhysics();
		sr.sortingOrder = srOrder;
		inTransit = true;
		StartCoroutine(AnimatePosition(transform, pos, 5f, (done) =>
		{
			inTransit = false;
		}));
	}

	public IEnumerator PutBackWithDelay(int side, int n)
	{
		inTransit = true;
		yield return new WaitForSeconds(n);

		mc.bc.FindFreePositionInCenter((pos) =>
		{
			transform.position = pos;
			isOut = false;
			collectedBy = -1;
			Unpocket();
			EnablePhysics();
			inTransit = false;
		});
	}

	//a coin behind the player's striker line is on foul
	public void CheckFoul(Player player)
	{
		Vector3 line = mc.bc.GetPositionForSide(player.side);
		onFoul = Vector3.Dot(transform.position - line, line.normalized) > 0f;
	}

	public void EnableHighlight(bool enable, Color color)
	{
		GameObject highlight = transform.Find("Highlight").gameObject;
		highlight.GetComponent<SpriteRenderer>().color = color;
		highlight.SetActive(enable);
	}

	public void EnablePhysics()
	{
		physicsEnabled = true;
		rb.simulated = true;
	}

	public void DisablePhysics()
	{
		physicsEnabled = false;
		rb.velocity = Vector2.zero;
		rb.simulated = false;
	}

	public bool isStable()
	{
		return rb.velocity == Vector2.zero;
	}

	public virtual SFSObject GetDataToSend()
	{
		StreamData data = new StreamData();
		data.position = transform.position;
		data.rotation = transform.rotation;
		data.velocity = rb.velocity;
		data.transformPosition = transform.position;
		data.pocketOrder = pocketOrder;
		data.collectOrder = collectOrder;
		data.isPocketed = isPocketed;
		data.isOut = isOut;
		data.collectedBy = collectedBy;
		return data.GetCoinSFSObject();
	}

	public virtual void UseReceivedData(SFSObject streamData)
	{
		if (streamData == null)
		{
			return;
		}
		lastReceivedStreamData = streamData;

		StreamData data = new StreamData(streamData);
		pocketOrder = data.pocketOrder;
		collectOrder = data.collectOrder;
		isPocketed = data.isPocketed;
		isOut = data.isOut;
		collectedBy = data.collectedBy;
	}

	protected virtual void AnimateReceivedData()
	{
		if (lastReceivedStreamData == null)
		{
			return;
		}
		StreamData data = new StreamData(lastReceivedStreamData);
		float smooth = Time.deltaTime * 10f;
		transform.position = Vector3.Lerp(transform.position, data.position, smooth);
		transform.rotation = Quaternion.Lerp(transform.rotation, data.rotation, smooth);
	}

	protected virtual void OnCollisionEnter2D(Collision2D collision)
	{
		mc.bc.PlayHitAudio(Mathf.Clamp01(collision.relativeVelocity.magnitude / 10f));
	}

	protected virtual void OnTriggerEnter2D(Collider2D other)
	{
	}

	protected virtual void OnTriggerExit2D(Collider2D other)
	{
	}
}

/*
 * Drives the player's striker: the player slides it along a baseline, drags to aim and set power,
 * and releases to fire an impulse. Each frame, Update hands mouse input to DesktopControl.
 * Pressing, dragging and releasing move the striker through positioning (SelectPosition), aiming
 * (ControlShot and ShowHit) and firing (Shoot, Shot, SetShot), with StopShot resetting the guides
 * between them. The state flags positionSelected, canControlShot and canLeaveShot decide which
 * branch each mouse event takes. The striker records what it hits in hits and counts coin overlaps
 * in positioningHits while it is being placed. Guide scale, arrow size and a shot flag are sent as
 * network data and smoothed back in on the receiving copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StrikerController : CoinController {

	/// <summary>
	/// Its side decides the axis SelectPosition slides along and the side passed to the board
	/// helpers.
	/// </summary>
	public Player player;
	public const float MAX_SHOT_POWER = 4000f;
	public Vector3 defaultPosition;
	public Quaternion defaultRotation;
    /// <summary>
    /// Colliders struck this turn, in order: a coin's CoinController, or null for anything not
    /// tagged Coin. Enable replaces the list each activation.
    /// </summary>
    public List<CoinController> hits;
	/// <summary>
	/// Number of Coin-tagged triggers the striker overlaps while being placed. A placement is
	/// committed on release only when this is zero.
	/// </summary>
	public int positioningHits = 0;
	public int shineOrder;

    public bool breakCoins = true;
    public GameObject guideOval;
	public GameObject guideArrowWrap;
	public GameObject guideArrowMask;
	public GameObject guideArrowShines;
	public GameObject guideTrail;
	public GameObject hitFoul;
	public SpriteRenderer guideArrowSr;
	public SpriteRenderer hitArrowSr;
	public SpriteRenderer shineSr;
	protected const float ARROW_SIZE_Y_MUL = 2.5f;
	protected const float MIN_ARROW_SIZE_Y = 1f;
	protected const float MIN_GUIDE_SCALE = 0.4f;
	protected const float MAX_GUIDE_SCALE = 1f;
	/// <summary>
	/// Radius of the circle cast in ShowHit and of the gizmo sphere.
	/// </summary>
	protected float circleRadius = 0.42f;
	private const float MIN_SHOT_POWER = 50f;

    public bool activated;
	protected Vector3 freePosition;
	protected bool active = false;
	protected bool positionSelected = false;
	protected bool canControlShot = false;
	protected bool controllingShot = false;
	protected bool shot = false;
	protected bool canInteract;
	protected bool canLeaveShot = false;
	private SpriteRenderer positionIndicatorSr;
	private SpriteRenderer designSr;
	private int designOrder;
	/// <summary>
	/// Every descendant sprite tagged Glow, collected by FindGlows and recoloured together by
	/// SetGlow.
	/// </summary>
	private List<SpriteRenderer> glows;
	/// <summary>
	/// Cached in Activated and used by ShowHit's foul check.
	/// </summary>
	private bool mustPocketQueen;
	protected bool shotTaken = false;
	private Vector3 hitPos = Vector3.zero;

    protected override void Awake () {
		base.Awake ();

        positionIndicatorSr = transform.Find ("PositionIndicator").GetComponent<SpriteRenderer> ();
		designSr = transform.Find ("Design").GetComponent<SpriteRenderer> ();
		shineSr = transform.Find ("Shine").GetComponent<SpriteRenderer> ();
		// The original sorting orders are saved so Unpocket can restore them after Pocketed raises
		// them.
		shineOrder = shineSr.sortingOrder;
		designOrder = designSr.sortingOrder;

		InitData ();
	}

    protected override void Start () {
		base.Start ();
		// Starts with the guides collapsed and shot control off.
		StopShot ();
	}

    protected virtual void InitData () {
        hits = new List<CoinController>();

        GameObject guide = transform.Find ("Guide").gameObject;
		guideOval = guide.transform.Find ("GuideOval").gameObject;
		guideTrail = guide.transform.Find ("GuideTrail").gameObject;

        guideArrowWrap = guideOval.transform.Find ("GuideArrowWrap").gameObject;
		guideArrowMask = guideArrowWrap.transform.Find ("GuideArrowMask").gameObject;
		hitFoul = guide.transform.Find("HitFoul").gameObject;
		guideArrowSr = guideArrowWrap.transform.Find ("GuideArrow").GetComponent<SpriteRenderer> ();
        hitArrowSr = guide.transform.Find("HitArrow").GetComponent<SpriteRenderer>();

        glows = new List<SpriteRenderer> ();

		// Physics starts enabled; Activate disables it while the striker is placed.
		FindGlows (transform);

		EnablePhysics ();
	}

	/// <summary>
	/// Depth-first walk that adds a child's SpriteRenderer to glows when its tag is Glow, then
	/// recurses into any child that has children.
	/// </summary>
	void FindGlows (Transform trn) {
		for (int i = 0; i < trn.childCount; i++) {
			if (trn.GetChild (i).tag == "Glow") {
				glows.Add (trn.GetChild (i).GetComponent<SpriteRenderer> ());
			}

			if (trn.GetChild (i).childCount > 0) {
				FindGlows (trn.GetChild (i));
			}
		}
	}

    public override void Update () {
		base.Update ();

		if (!active) {
			return;
		}

		if (canInteract) {
			DesktopControl ();
        }
	}

    /// <summary>
    /// A press decides between repositioning and aiming, a hold drags or aims, and a release
    /// commits a placement or fires.
    /// </summary>
    protected virtual void DesktopControl () {
        if (Input.GetMouseButton (0)) {
			if (!positionSelected) {
				SelectPosition ();
			} else if (canControlShot) {
				ControlShot ();
			}
		}

        if (Input.GetMouseButtonDown (0)) {
			if (!positionSelected) {
				EnablePositionSelection ();
			} else {
                // The click is measured in the striker's local space against the guide oval. A
                // vertical gap of 0.8 to 2.2 reopens positioning. A click within 0.8 on both axes
                // starts aiming. Any other click does nothing.
                Vector3 hitPos = transform.InverseTransformPoint (GetMousePosition ());
				float dy = Mathf.Abs (hitPos.y - guideOval.transform.localPosition.y);
				float dx = Mathf.Abs (hitPos.x - guideOval.transform.localPosition.x);

                if (dy > 0.8f && dy < 2.2f) {
					EnablePositionSelection ();
				} else if (dy < 0.8f && dx < 0.8f) {
					StartShot ();
				}
			}
		}

        if (Input.GetMouseButtonUp (0)) {
			if (!positionSelected) {
				// A release while coins still overlap keeps positioning open, so the striker
				// cannot be left on top of a coin.
				if (positioningHits == 0) {
					DisablePositionSelection ();
				}
			} else {
				if (!canLeaveShot) {
					// Shoot must start before StopShot because its canControlShot check runs
					// synchronously, up to the first yield, before StopShot clears the flag. When
					// canLeaveShot is set (a very short drag), the release cancels instead of
					// firing.
					StartCoroutine (Shoot ());
				}
				StopShot ();
			}
		}
	}

	protected virtual void StartShot () {
		canControlShot = true;
	}

    /// <summary>
    /// Drag distance times 0.4, capped at 1, sets the target scale of the oval, the arrow mask and
    /// the arrow length. Example: a mouse 2 units away gives dist 0.8 and an arrow height of 2.0.
    /// At 0.5 units it gives dist 0.2 and height 0.5, so the arrow is also scaled to 0.5. Any
    /// distance of 2.5 units or more reaches the cap.
    /// </summary>
    protected virtual void ControlShot () {
		Vector3 mousePosition = GetMousePosition ();
		float dragDist = 10f;
		float dist = Vector3.Distance (transform.position, mousePosition) * .4f;
		Vector3 guideOvalScale = new Vector3 (dist, dist, 1f);
		Vector3 guideArrowMaskScale = new Vector3 (1f, dist, 1f);

        if (dist > 1f) {
			guideOvalScale = new Vector3 (1f, 1f, 1f);
			guideArrowMaskScale = new Vector3 (1f, 1f, 1f);
			dist = 1f;
		}

		//scale oval
		guideOval.transform.localScale = Vector3.Lerp (guideOval.transform.localScale, guideOvalScale, Time.deltaTime * dragDist);
		//size arrow
		guideArrowMask.transform.localScale = Vector3.Lerp (guideArrowMask.transform.localScale, guideArrowMaskScale, Time.deltaTime * dragDist);

        float guideArrowSizeY = dist * ARROW_SIZE_Y_MUL;
		Vector2 sizeVector = new Vector2 (MIN_GUIDE_SCALE, guideArrowSizeY);
		guideArrowSr.size = Vector2.Lerp (guideArrowSr.size, sizeVector, Time.deltaTime * dragDist);

		if (guideArrowSizeY < MIN_ARROW_SIZE_Y) {
			float scale = guideArrowSizeY / MIN_ARROW_SIZE_Y;
			guideArrowSr.transform.localScale = new Vector3 (scale, scale, 1f);
		} else {
			guideArrowSr.transform.localScale = Vector3.one;
		}

		Vector3 direction = mousePosition - transform.position;
		// Atan2(x, -y) gives 0 when the mouse is directly below the striker, so the arrow points
		// opposite the drag. Subtracting the striker's own z rotation makes the angle usable as a
		// local rotation.
		float angle = Mathf.Atan2 (direction.x, -direction.y) * Mathf.Rad2Deg - transform.eulerAngles.z;

		float arrowAngleMulSmooth = 10f;

		Quaternion targetRotation = Quaternion.AngleAxis (angle, Vector3.forward);
		Quaternion trailTargetRotation = targetRotation;
        trailTargetRotation.eulerAngles = trailTargetRotation.eulerAngles * 1f;

        guideArrowWrap.transform.localRotation = Quaternion.Lerp (guideArrowWrap.transform.localRotation, targetRotation, Time.deltaTime * arrowAngleMulSmooth);
		guideTrail.transform.localRotation = Quaternion.Lerp (guideTrail.transform.localRotation, trailTargetRotation, Time.deltaTime * arrowAngleMulSmooth);

        //animate arrow shines
        if (dist < 0.24f) {
			// Below 0.24 the release cancels the shot instead of firing.
			canLeaveShot = true;
		} else {
			canLeaveShot = false;
		}

		AnimateArrowShine ();

		ShowHit (dist);
	}

	/// <summary>
	/// Casts a circle of the striker's radius along the arrow's direction. When it meets a Coin,
	/// ShowHit places the hit arrow on that coin and points it along the negated surface normal
	/// with a length of dragDist. It shows the foul marker if the coin is on foul, or if the queen
	/// must be pocketed, is not yet pocketed, and this coin is not the queen.
	/// </summary>
	protected void ShowHit (float dragDist) {
		float arrowSmooth = 10f;
		RaycastHit2D hit = Physics2D.CircleCast (transform.position, circleRadius, guideArrowSr.transform.up);

		hitPos = new Vector3 (hit.point.x, hit.point.y, 0f);

		Vector3 reflect = hit.normal * -1f;
		Vector3 reflectHit = hitPos + (reflect * dragDist * 2f);

        if (hit.collider.tag == "Coin") {
			Vector3 coinPos = hit.collider.transform.position;

            hitArrowSr.transform.position = coinPos;

            hitFoul.transform.position = coinPos;

            hitArrowSr.transform.localScale = Vector3.Lerp(hitArrowSr.transform.localScale, Vector3.one, Time.deltaTime * arrowSmooth);

            // This angle turns the arrow sprite so that its up axis matches reflect.
            float arrowAngle = Mathf.Atan2 (-reflect.x, reflect.y) * Mathf.Rad2Deg;
			Quaternion targetRotation = Quaternion.AngleAxis (arrowAngle, Vector3.forward);

            hitArrowSr.transform.rotation = targetRotation;

            float arrowSizeY = dragDist * 1f;

            Vector2 arrowSize = hitArrowSr.size;
			arrowSize.y = arrowSizeY;

			hitArrowSr.size = Vector2.Lerp (hitArrowSr.size, arrowSize, Time.deltaTime * arrowSmooth);

            CoinController hitCoin = mc.bc.FindCoinByName (hit.collider.name);
            bool foul = hitCoin.onFoul || (mustPocketQueen && !mc.bc.queen.isPocketed && hitCoin.coinType != CoinType.QUEEN);

            hitFoul.transform.localScale = foul ? Vector3.one : Vector3.zero;
		} else {
			hitFoul.transform.localScale = Vector3.zero;
			hitArrowSr.transform.localScale = Vector3.zero;
		}
	}
    private void OnDrawGizmos () {
		if (hitPos == Vector3.zero) {
			return;
		}
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere (hitPos, circleRadius);
	}

	protected void StopShot () {
		canControlShot = false;
		controllingShot = false;

		// Only the oval animates down. The arrow mask and arrow height are zeroed at once.
		StartCoroutine (AnimateScale (guideOval.transform, Vector3.zero, 2f, delegate {
		}));

		guideArrowMask.transform.localScale = new Vector3 (1f, 0f, 1f);

		Vector3 arrow = guideArrowSr.size;
		arrow.y = 0f;
		guideArrowSr.size = arrow;
        hitFoul.transform.localScale = Vector3.zero;
        hitArrowSr.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Fires only if aiming was started. Power comes from the current oval scale: below 0.85 the
    /// scale is multiplied by 50, otherwise by 100. A scale of 0.5 gives 25 and a scale of 0.9
    /// gives 90.
    /// </summary>
    protected IEnumerator Shoot () {
        if(!canControlShot) {
            yield break;
        }

        yield return new WaitForFixedUpdate ();
        Vector3 direction = guideArrowSr.transform.up;

		float scl = guideOval.transform.localScale.y / MAX_GUIDE_SCALE;
		float max = (scl < .85f) ? (MIN_SHOT_POWER) : 100f;
		float power = max * scl;

        Vector2 force = direction * power;

        int truncDigits = 2;
        // Position and force both pass through Util.Truncate with 2 digits, and the same truncated
        // values are applied here and passed to Shot.
        Vector3 truncatedPos = new Vector3(Util.Truncate(transform.position.x, truncDigits), Util.Truncate(transform.position.y, truncDigits), Util.Truncate(transform.position.z, truncDigits));
        Vector2 truncatedForce = new Vector3(Util.Truncate(force.x, truncDigits), Util.Truncate(force.y, truncDigits));

        transform.position = truncatedPos;

        rb.AddForce(truncatedForce, ForceMode2D.Impulse);

        Shot(truncatedPos, truncatedForce);
    }

    /// <summary>
    /// Applies a given impulse after the next fixed update.
    /// </summary>
    public IEnumerator Shoot(Vector3 force)
    {
        yield return new WaitForFixedUpdate();
        rb.AddForce(force, ForceMode2D.Impulse);
    }

    protected virtual void SelectPosition () {
        Vector3 mousePos = GetMousePosition ();

        // Top and bottom players slide along x and left and right players along y, clamped to
        // ±2.9, while the other axis is held. The striker eases toward the target at 10 times
        // deltaTime.
        if (player.side == Player.Side.BOTTOM || player.side == Player.Side.TOP) {
			mousePos.x = Mathf.Clamp (mousePos.x, -2.9f, 2.9f);
            mousePos.y = transform.position.y;
        } else if (player.side == Player.Side.LEFT || player.side == Player.Side.RIGHT) {
			mousePos.x = transform.position.x;
			mousePos.y = Mathf.Clamp (mousePos.y, -2.9f, 2.9f);
		}

		transform.position = Vector3.Lerp (transform.position, mousePos, Time.deltaTime * 10f);
	}

    protected virtual void Shot (Vector3 pos, Vector3 force) {
		StopShot();

        // A force of (-1,-1,-1) hides the guides without marking a shot or ending the turn.
        if (force == Vector3.one * -1f) {
			return;
        }

        shotTaken = true;

		mc.ShotTaken(pos, force);

		canInteract = false;

		StartCoroutine (SetShot ());
	}

    /// <summary>
    /// After a 1 second delay, waits until isStable reports true, then tells mc the turn is
    /// complete.
    /// </summary>
    protected IEnumerator SetShot () {
		yield return new WaitForSeconds(1f);
		shot = true;

		yield return new WaitWhile (() => !isStable ());
		mc.TurnComplete();
	}

    /// <summary>
    /// Each shine child rises by 0.03 each frame and wraps from above 3 back to -1.
    /// </summary>
    protected void AnimateArrowShine () {
		for (int i = 0; i < guideArrowMask.transform.childCount; i++) {
			GameObject go = guideArrowMask.transform.GetChild(i).gameObject;
			Vector3 pos = go.transform.localPosition;
			pos.y += .03f;

			if (pos.y > 3f) {
				pos.y = -1f;
            }

			go.transform.localPosition = pos;
		}
	}

	public void SetDesign (Color c) {
		designSr.color = c;
	}

    public CoinController GetFirstHit () {
        if(hits.Count == 0) {
            return null;
        }
        // Returns null both when nothing was hit and when the first collider was not a coin.
        return hits[0];
    }

    public bool isFirstHitQueen() {
        return hits[0].coinType == CoinType.QUEEN;
    }

    public bool isAnyHit()
    {
        return hits.Count > 0;
    }

    /// <summary>
    /// Keeps the design and shine sprites stacked above the base sprite once the base has set its
    /// pocketed order.
    /// </summary>
    public override int Pocketed (int order) {
		int _order = base.Pocketed (order);
        designSr.sortingOrder = sr.sortingOrder + 1;
        shineSr.sortingOrder = designSr.sortingOrder + 1;
		return _order;
	}

	public override void Unpocket () {
		base.Unpocket ();
        sr.sortingOrder = srOrder;
		designSr.sortingOrder = designOrder;
		shineSr.sortingOrder = shineOrder;
	}

    /// <summary>
    /// Caches the queen rule for ShowHit, then commits the position, which also turns the collider
    /// back from a trigger.
    /// </summary>
    protected virtual void Activated() {
		mc.HighlightCoins ();

		EnablePhysics ();

		mustPocketQueen = mc.MustPocketQueen ();

        activated = true;
		shotTaken = false;

		DisablePositionSelection ();
	}

    /// <summary>
    /// Physics stays off while the striker is placed and comes back on in Activated.
    /// </summary>
    public void Activate (bool animated) {
		transform.rotation = defaultRotation;

		Enable ();
		DisablePhysics ();

        activated = false;

        if (!animated) {
			transform.position = defaultPosition;
			freePosition = defaultPosition;

            Activated();
		} else {
			StartCoroutine (ActivateStrikerAnimated ());
		}
	}

    protected virtual IEnumerator ActivateStrikerAnimated () {
        yield return new WaitForSeconds(0);

		// A returned Vector3.zero means no free position, so the side's default position is used
		// and position selection is enabled.
		mc.bc.FindFreePositionOnSide (player.side, delegate (Vector3 calculatedPosition) {
			if (calculatedPosition == Vector3.zero) {
				calculatedPosition = mc.bc.GetPositionForSide (player.side);
				EnablePositionSelection ();
			}

			StartCoroutine (AnimatePosition (transform, calculatedPosition, 1f, delegate (bool moved) {
				freePosition = calculatedPosition;

				Activated();
			}));
		});
	}

	public void Deactivate (bool animated) {
        activated = false;
		DisablePhysics ();
		StopShot ();

        // Parks the striker at ten times its default position. It is disabled and unpocketed only
        // after it arrives.
        Vector3 deactivatePosition = defaultPosition * 10f;
		if (!animated) {
			transform.position = deactivatePosition;
			Disable ();
			Unpocket ();
		} else {
			StartCoroutine (AnimatePosition (transform, deactivatePosition, 1f, delegate (bool callBack) {
				Disable ();
				Unpocket ();
			}));
		}
	}

	/// <summary>
	/// While positioning, the striker is a kinematic trigger, so overlapping coins raise trigger
	/// events instead of pushing it.
	/// </summary>
	void EnableTrigger () {
		rb.isKinematic = true;
		col.isTrigger = true;
	}

	void DisableTrigger () {
		rb.isKinematic = false;
		col.isTrigger = false;
	}

    public void Disable () {
		active = false;
		DisablePositionSelection ();
	}

    public void Enable () {
		active = true;
		canInteract = true;
		hits = new List<CoinController>();
    }

	/// <summary>
	/// Shows the position indicator, resets the overlap count, and switches the collider to trigger
	/// mode.
	/// </summary>
	protected virtual void EnablePositionSelection () {
		positionSelected = false;

		StartCoroutine (AnimateScale (positionIndicatorSr.transform, Vector3.one, 2f, delegate {}));

		positioningHits = 0;

		EnableTrigger ();
	}

	protected virtual void DisablePositionSelection () {
		positioningHits = 0;
		positionSelected = true;

		// The indicator collapses on x to hide it.
		StartCoroutine (AnimateScale (positionIndicatorSr.transform, new Vector3(0f, 1f, 1f), 2f, delegate {}));

		DisableTrigger ();
	}

    protected override void OnCollisionEnter2D (Collision2D col) {
		if (col.collider.tag == "Coin") {
            CoinController hitCoin = col.collider.GetComponent<CoinController>();
            hits.Add(hitCoin);
        } else {
            // Non-coin collisions are recorded as null entries so the order of hits is kept.
            hits.Add(null);
		}
	}

	protected void SetGlow (Color c) {
		for (int i = 0; i < glows.Count; i++) {
			glows [i].color = c;
		}
	}

    protected override void OnTriggerEnter2D(Collider2D col) {
		if (col.tag == "Coin") {
			positioningHits++;
			SetGlow (Globals.FOUL_COLOR);
		}
	}

	/// <summary>
	/// The count is floored at zero. The glow returns to white once no coins overlap.
	/// </summary>
	protected override void OnTriggerExit2D(Collider2D col) {
		if (col.tag == "Coin") {
			positioningHits--;
		}

		if (positioningHits < 0) {
			positioningHits = 0;
		}
		
		if (positioningHits == 0) {
			SetGlow (Color.white);
		}
	}

	IEnumerator Test () {
		yield return new WaitForSeconds (2f);
		Vector2 force = new Vector2 (.05f, .46f) * MAX_SHOT_POWER;
		rb.AddForce (force);
	}

    public override Sfs2X.Entities.Data.SFSObject GetDataToSend () {
		Sfs2X.Entities.Data.SFSObject sfsObject = base.GetDataToSend ();

		// The indicator and guide values are added only when their transforms report hasChanged.
		// Key 05 is sent every time.
		if (positionIndicatorSr.transform.hasChanged) {
			sfsObject.PutUtfString ("00", Util.Vector3ToString(positionIndicatorSr.transform.localScale));
		}

		if (guideOval.transform.hasChanged) {
			sfsObject.PutUtfString ("01", Util.Vector3ToString(guideOval.transform.localScale));
			sfsObject.PutUtfString ("02", Util.Vector2ToString(guideArrowSr.size));
			sfsObject.PutUtfString ("03", Util.Vector3ToString(guideArrowSr.transform.position));
			sfsObject.PutUtfString ("04", Util.Vector3ToString(guideTrail.transform.rotation.eulerAngles));
		}

        sfsObject.PutInt ("05", (shotTaken ? 1 : 0));

        return sfsObject;
	}

    public override void UseReceivedData (Sfs2X.Entities.Data.SFSObject streamData) {
        base.UseReceivedData (streamData);

        if (streamData == null) {
            return;
        }

        Vector2 vel = Vector2.zero;
        if(streamData.ContainsKey("2")) {
            vel = Util.StringToVector2(streamData.GetUtfString("2"));
        }

        // A nonzero received velocity under key 2 turns physics on, and a zero or missing one
        // turns it off.
        if(vel != Vector2.zero) {
            if(!physicsEnabled) {
                EnablePhysics();
            }
        } else {
            if(physicsEnabled) {
                DisablePhysics();
            }
        }
    }

	protected override void AnimateReceivedData () {
		if (lastReceivedStreamData == null) {
			return;
		}

		base.AnimateReceivedData ();

		// Each received value is eased toward at 10 times deltaTime per frame instead of being
		// applied directly.
		float smoothBuffer = Time.deltaTime * 10f;

        if (lastReceivedStreamData.ContainsKey("00")) {
			positionIndicatorSr.transform.localScale = Vector3.Lerp (positionIndicatorSr.transform.localScale, Util.StringToVector3(lastReceivedStreamData.GetUtfString("00")), smoothBuffer);
		}

		if (lastReceivedStreamData.ContainsKey("01")) {
			guideOval.transform.localScale = Vector3.Lerp (guideOval.transform.localScale, Util.StringToVector3 (lastReceivedStreamData.GetUtfString ("01")), smoothBuffer);
			guideArrowSr.size = Vector2.Lerp (guideArrowSr.size, Util.StringToVector2 (lastReceivedStreamData.GetUtfString ("02")), smoothBuffer);
			guideArrowSr.transform.position = Vector3.Lerp (guideArrowSr.transform.position, Util.StringToVector3 (lastReceivedStreamData.GetUtfString ("03")), smoothBuffer);

            Quaternion targetAngle = new Quaternion(); ;
            // The one received rotation is used for both the arrow sprite and the trail.
            targetAngle.eulerAngles = Util.StringToVector3(lastReceivedStreamData.GetUtfString("04"));
			guideArrowSr.transform.rotation = Quaternion.Lerp (guideArrowSr.transform.rotation, targetAngle, smoothBuffer);
			guideTrail.transform.rotation = Quaternion.Lerp (guideTrail.transform.rotation, targetAngle, smoothBuffer);
		}

        bool shotTaken = Util.IntToBool (lastReceivedStreamData.GetInt("05"));
        // The first time the remote side reports a shot, the local guides are hidden through
        // StopShot.
        if (shotTaken) {
            if (shotTaken && !this.shotTaken) {
                this.shotTaken = true;
				StopShot ();
            } else if(!shotTaken && this.shotTaken) {
                this.shotTaken = false;
            }
        }
    }
}

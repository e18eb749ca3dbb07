/*
 * Adapts the striker to a tutorial: each positioning and shot step is reported to the tutorial
 * screen instead of the match controller. Activation skips coin highlighting and the queen check.
 * Once the striker is positioned, it stops moving. A shot calls tsc.Shot instead of reporting to
 * mc and waiting for the turn to complete.
 */
using System.Collections;
using UnityEngine;

public class TutorialStrikerController : StrikerController {

    TutorialScreenController tsc;
	bool startedPositioning = false;
    bool positioned = false;

    protected override void InitData () {
		base.InitData ();
		tsc = GameObject.Find ("Canvas").GetComponent<TutorialScreenController> ();
	}

    /// <summary>
    /// Setting positioned to true during the EnablePositionSelection call skips the base enabling
    /// but still lets the screen be notified. Resetting both flags afterwards means the next call
    /// enables selection and notifies the screen again.
    /// </summary>
    protected override void Activated () {
		EnablePhysics ();

        activated = true;
		shotTaken = false;
        positioned = true;

		EnablePositionSelection ();

        positioned = false;
		startedPositioning = false;
	}

    protected override void Shot (Vector3 pos, Vector3 force) {
        StopShot ();

        if (force == Vector3.one * -1f) {
            return;
        }
        shotTaken = true;

        canInteract = false;

        tsc.Shot ();
	}

    /// <summary>
    /// Unlike the base, the fallback position does not enable position selection.
    /// </summary>
    protected override IEnumerator ActivateStrikerAnimated () {
        yield return new WaitForSeconds(0);
        mc.bc.FindFreePositionOnSide (player.side, delegate (Vector3 calculatedPosition) {
			if (calculatedPosition == Vector3.zero) {
				calculatedPosition = mc.bc.GetPositionForSide (player.side);
			}

			StartCoroutine (AnimatePosition (transform, calculatedPosition, 1f, delegate (bool moved) {
				freePosition = calculatedPosition;

				Activated ();
			}));
		});
	}

	protected override void EnablePositionSelection () {
		if (!positioned) {
			base.EnablePositionSelection ();
		}

		if (!startedPositioning) {
			startedPositioning = true;
			tsc.StartedStrikerPositioning ();
		}
	}

	protected override void DisablePositionSelection () {
		base.DisablePositionSelection ();

        // The screen is notified once per positioning cycle.
        if (!positioned) {
			positioned = true;
			tsc.SetStrikerPositioned ();
		}
	}

	protected override void StartShot () {
		base.StartShot ();
		tsc.ShotStarted ();
	}

	/// <summary>
	/// Uses the same press, hold and release logic as the base handler. Its calls dispatch to this
	/// class's overrides.
	/// </summary>
	protected override void DesktopControl () {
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
				if (positioningHits == 0) {
					DisablePositionSelection ();
				}
			} else {
				if (!canLeaveShot) {
					StartCoroutine (Shoot ());
				}

				StopShot ();
			}
		}
	}

    protected override void SelectPosition () {
		// Once positioned, the striker no longer follows the mouse.
		if (!positioned) {
			base.SelectPosition ();
		}
	}
}

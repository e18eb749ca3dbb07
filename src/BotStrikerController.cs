/*
 * Drives a computer-controlled striker that picks a coin and pocket, finds a shooting spot along
 * its baseline, then fires. Activated moves the striker to the start corner and only then sets
 * botActive. DesktopControl then runs the pipeline once per activation, guarded by shotStarted.
 * FindOptiomalCoins pairs coins with holes, FindShotAngles sweeps toward the end corner to fill in
 * each pairing's position and direction, and FindOptimalShot picks one. PositionForShot, Shoot and
 * AnimateGuide then move back, show the guide and apply force.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;
using System;

public class BotStrikerController : StrikerController
{
    /// <summary>
    /// One candidate shot: fromPos and dir are filled in by FindShotAngles, and the two flags feed
    /// the choice made in FindOptimalShot.
    /// </summary>
    private struct Shott
    {
        public CoinController coin;
        public HoleController hole;
        public Vector3 fromPos;
        public Vector3 dir;
        public bool pathToHoleClear;
        public bool pathToCoinClear;
    }

    private Vector3 hitPos;

    private bool shotStarted;
    private bool botShot;

    private Vector3 startCornerPos;
    private Vector3 endCornerPos;

    private bool botActive;

    /// <summary>
    /// Resets the per-turn flags before the corner animation, so DesktopControl stays idle until
    /// the striker reaches the start corner.
    /// </summary>
    protected override void Activated()
    {
        base.Activated();

        shotStarted = false;
        botShot = false;

        startCornerPos = mc.bc.GetStartCornerForSide(player.side);
        endCornerPos = mc.bc.GetEndCornerForSide(player.side);

        EnablePositionSelection();

        StartCoroutine(AnimatePosition(transform, startCornerPos, 2.0f,
            (callback) =>
            {
                botActive = true;
            }));
    }

    protected override void DesktopControl()
    {
        if (!botActive)
            return;

        if (shotStarted)
            return;

        // Set before the coroutine starts, so later frames return early instead of starting a
        // second sweep while the first is still running.
        shotStarted = true;

        StartCoroutine(FindShotAngles(FindOptiomalCoins(), (optimalShots) =>
        {
            Shott optimalShott = FindOptimalShot(optimalShots);
            StartCoroutine(PositionForShot(optimalShott));
        }));
    }

    /// <summary>
    /// In professional matches, only the player's own coins and the queen are kept, and only the
    /// queen is kept while it still must be pocketed. Each kept coin is paired with the nearest
    /// hole on the same side of local y = 0.5.
    /// </summary>
    private List<Shott> FindOptiomalCoins()
    {
        List<Shott> identifiedShots = new List<Shott>();
        List<CoinController> onBoardCoins = mc.bc.GetUnpocketedOnBoardCoins();
        List<HoleController> allHoles = mc.bc.GetAllHoles();
        for (int i = 0; i < onBoardCoins.Count; i++)
        {
            if (mc.matchType == MatchController.MatchType.PROFESSIONAL)
            {
                if (onBoardCoins[i].coinType != player.coinType && onBoardCoins[i].coinType != CoinController.CoinType.QUEEN)
                    continue;
            }

            if (mc.MustPocketQueen() && !mc.isQueenPocketed())
            {
                if (onBoardCoins[i].coinType != CoinController.CoinType.QUEEN)
                    continue;
            }

            Vector3 coinLocalPos = transform.InverseTransformPoint(onBoardCoins[i].transform.position);
            Shott identifiedShott = new Shott();
            identifiedShott.coin = onBoardCoins[i];

            float shortestDistToHole = Mathf.Infinity;
            for (int h = 0; h < allHoles.Count; h++)
            {
                Vector3 holeLocalPos = transform.InverseTransformPoint(allHoles[h].transform.position);

                //CHECK HOLE SIDE
                if (coinLocalPos.y < 0.5f && holeLocalPos.y > 0.5f || coinLocalPos.y > 0.5f && holeLocalPos.y < 0.5f)
                    continue;

                float distToHole = Vector3.Distance(allHoles[h].transform.position, onBoardCoins[i].transform.position);
                if (distToHole < shortestDistToHole)
                {
                    shortestDistToHole = distToHole;

                    identifiedShott.hole = allHoles[h];
                }
            }

            if (isPathToHoleClear(identifiedShott.coin, identifiedShott.hole))
            {
                identifiedShott.pathToHoleClear = true;
            }

            identifiedShots.Add(identifiedShott);
        }

        return identifiedShots;
    }

    /// <summary>
    /// Each frame the striker is lerped toward the end corner, and for each candidate the aim point
    /// sits one unit behind the coin, opposite the hole. hitAngle is the gap between the
    /// striker-to-aim angle and the coin-to-hole angle. For example, 30° and 30° give 0, which is a
    /// straight push.
    /// </summary>
    IEnumerator FindShotAngles(List<Shott> identifiedShots, Action<List<Shott>> callback)
    {
        List<float> minAngles = new List<float>();
        for (int i = 0; i < identifiedShots.Count; i++)
        {
            minAngles.Add(Mathf.Infinity);
        }

        float t = 0.0f;
        //Find the ideal position to shoot ideal shot
        while (Vector3.Distance(transform.position, endCornerPos) > 0.05f)
        {
            t += Time.deltaTime;
            // The lerp fraction t * 0.02 grows every frame, so the slide speeds up. The loop ends
            // once the striker is within 0.05 units of the corner.
            transform.position = Vector3.Lerp(transform.position, endCornerPos, t * 0.02f);

            for (int i = 0; i < identifiedShots.Count; i++)
            {
                Shott identifiedShott = identifiedShots[i];
                Vector3 dirToHole = identifiedShott.hole.center - identifiedShott.coin.transform.position;
                float dirToHoleAngle = Vector3.Angle(Vector3.up, dirToHole);
                Vector3 dir = identifiedShott.coin.transform.position - (dirToHole.normalized) - transform.position;
                float dirAngle = Vector3.Angle(Vector3.up, dir);

                float hitAngle = Mathf.Abs(dirAngle - dirToHoleAngle);
                Vector3 cross = Vector3.Cross(Vector3.up, dir);
                if (hitAngle < minAngles[i])
                {
                    // Vector3.Angle is unsigned, so mirror-image directions score the same. The
                    // cross.z sign therefore keeps only approaches that come from the side
                    // matching the hole's x sign.
                    if (positioningHits == 0)
                    {
                        //CHECK HOLE SIDE
                        if (identifiedShott.hole.transform.position.x > 0 && cross.z < 0 ||
                        identifiedShott.hole.transform.position.x < 0 && cross.z > 0)
                        {
                            minAngles[i] = hitAngle;

                            identifiedShott.fromPos = transform.position;
                            identifiedShott.dir = dir;

                            if (isPathToCoinClear(identifiedShott.coin, dir))
                            {
                                identifiedShott.pathToCoinClear = true;
                            }
                        }
                    }

                    // Shott is a struct, so the modified copy must be written back into the list.
                    identifiedShots[i] = identifiedShott;
                }
            }

            yield return null;
        }

        callback(identifiedShots);
    }

    /// <summary>
    /// If the list is empty, it shoots straight along transform.up at a random coin. Otherwise it
    /// starts from a random shot, and the loop leaves the last shot that has both paths clear.
    /// Failing that, it leaves the last shot with one clear path, and failing that, the random
    /// shot.
    /// </summary>
    private Shott FindOptimalShot(List<Shott> optimalShots)
    {
        Shott shott = new Shott();

        if (optimalShots.Count == 0)
        {
            //If it cant spot a shot, it hits a random coin
            CoinController identifiedCoin = mc.bc.GetOnBoardCoins()[UnityEngine.Random.Range(0, mc.bc.GetOnBoardCoins().Count)];
            Vector3 dir = transform.up;
            shott = new Shott()
            {
                coin = identifiedCoin,
                dir = dir,
                fromPos = freePosition
            };
        }
        else
        {
            //Random shot
            shott = optimalShots[UnityEngine.Random.Range(0, optimalShots.Count)];
            for (int i = 0; i < optimalShots.Count; i++)
            {
                Shott thisShot = optimalShots[i];
                //Shot with path to coin or hole, unless one with both is chosen
                if ((thisShot.pathToCoinClear || thisShot.pathToHoleClear) && !(shott.pathToCoinClear && shott.pathToHoleClear))
                {
                    shott = thisShot;
                }

                //Shot with path to coin and hole
                else if (thisShot.pathToCoinClear && thisShot.pathToHoleClear)
                {
                    shott = thisShot;
                }
            }
        }

        return shott;
    }

    /// <summary>
    /// Moves to the chosen fromPos over one second, then starts Shoot from the animation callback.
    /// </summary>
    IEnumerator PositionForShot(Shott shot)
    {
        EnablePositionSelection();
        StartCoroutine(AnimatePosition(transform, shot.fromPos, 1.0f, (callback) =>
        {
            StartCoroutine(Shoot(shot));
        }));

        yield return null;
    }

    IEnumerator Shoot(Shott shot)
    {
        botShot = true;
        SetGlow(Color.white);

        DisablePositionSelection();
        yield return new WaitForSeconds(1.0f);

        float power = UnityEngine.Random.Range(500f, 1000f);

        //Is coin far away or behind?
        Vector3 localCoinPos = transform.InverseTransformPoint(shot.coin.transform.position);
        float dist = Vector3.Distance(transform.position, shot.coin.transform.position);
        if (dist > 4 || localCoinPos.y < transform.localPosition.y)
        {
            power = UnityEngine.Random.Range(500f, 2000f);
        }

        // This choice decides the final power. A blocked path gives full power, and a fully clear
        // shot gets a random value between 2000 and MAX_SHOT_POWER.
        if (!shot.pathToHoleClear || !shot.pathToCoinClear)
        {
            power = MAX_SHOT_POWER;
        }
        else
        {
            power = UnityEngine.Random.Range(2000f, MAX_SHOT_POWER);
        }

        StartCoroutine(AnimateGuide(shot, power, (scaled) =>
        {

            // Force is only applied after the guide animation finishes.
            Vector3 shotVec = shot.dir.normalized * power;
            rb.AddForce(shotVec);

            botShot = true;
            Shot(transform.position, shotVec);
        }));
    }

    IEnumerator AnimateGuide(Shott shot, float power, Action<bool> callback)
    {
        // The guide size is proportional to power and clamped. For example, half of MAX_SHOT_POWER
        // gives 0.5, unless MIN_GUIDE_SCALE is larger.
        float scl = power / MAX_SHOT_POWER;
        scl = Mathf.Clamp(scl, MIN_GUIDE_SCALE, 1.0f);

        Vector3 ovalScale = new Vector3(scl, scl, 1.0f);
        Vector3 guideArrowMaskScl = new Vector3(1.0f, scl, 1.0f);

        float arrowSizeY = scl * ARROW_SIZE_Y_MUL;
        Vector2 arrowSize = new Vector2(MIN_GUIDE_SCALE, arrowSizeY);

        float t = 0.0f;
        while (Vector3.Distance(guideOval.transform.localScale, ovalScale) > 0.05f)
        {
            t += Time.deltaTime;

            AnimateArrowShine();

            // t accumulates, so the lerp fraction reaches 1 after about a second and the scales
            // snap to their targets.
            guideOval.transform.localScale = Vector3.Lerp(guideOval.transform.localScale, ovalScale, t);
            guideArrowMask.transform.localScale = Vector3.Lerp(guideArrowMask.transform.localScale, guideArrowMaskScl, t);

            guideArrowSr.transform.localScale = Vector3.Lerp(guideArrowSr.transform.localScale, Vector3.one, t);

            guideArrowSr.size = Vector2.Lerp(guideArrowSr.size, arrowSize, Time.deltaTime * 10);

            // This converts dir to a rotation about the striker's forward axis. For example, (0,1)
            // gives 0° and (1,0) gives -90°.
            float angle = Mathf.Atan2(-shot.dir.x, shot.dir.y) * Mathf.Rad2Deg;
            Quaternion rot = Quaternion.AngleAxis(angle, transform.forward);

            Quaternion negRot = rot;
            negRot.eulerAngles *= 1.0f;

            guideArrowWrap.transform.rotation = rot;
            guideTrail.transform.rotation = negRot;

            yield return null;
        }

        yield return new WaitForSeconds(1.0f);
        callback(true);
        yield return null;
    }



    /// <summary>
    /// Casts a circle of the striker's radius from the coin toward the hole centre. The path counts
    /// as clear when the first collider hit is that hole or the object named "Sides".
    /// </summary>
    private bool isPathToHoleClear(CoinController coin, HoleController hole)
    {
        Vector3 coinPos = coin.transform.position;
        Vector3 dirToHole = hole.center - coinPos;

        RaycastHit2D circleCst = Physics2D.CircleCast(coinPos, circleRadius, dirToHole.normalized);

        Debug.DrawRay(coinPos, dirToHole, Color.red);

        if (circleCst.collider.name == hole.name || circleCst.collider.name == "Sides")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Casts from the striker along dir and counts the path as clear only when the target coin is
    /// the first collider hit. It also stores the hit point for the gizmo.
    /// </summary>
    private bool isPathToCoinClear(CoinController coin, Vector3 dir)
    {
        Vector3 strikerPos = transform.position;
        RaycastHit2D circleCst = Physics2D.CircleCast(strikerPos, circleRadius, dir.normalized);

        Debug.DrawRay(strikerPos, dir, Color.blue);

        hitPos = new Vector3(circleCst.point.x, circleCst.point.y, 0.0f);

        return circleCst.collider.name == coin.name;
    }

    private void OnDrawGizmos()
    {
        // hitPos stays at zero until isPathToCoinClear has run.
        if (hitPos == Vector3.zero)
            return;

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(hitPos, circleRadius);
    }
}

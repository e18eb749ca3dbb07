/*
 * Finds a free spot on the board by moving a trigger object around and counting how many coins or
 * other scanners it overlaps. It can search outward in a spiral from the center or sweep along a
 * side from one corner to the other; each search reports its position through a callback and then
 * destroys the scanner after five seconds. Non-striker coins and other scanners count as blocking;
 * strikers do not.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class ScannerController : MonoBehaviour
{
    public MatchController mc;

    /// <summary>
    /// Raised by trigger entry and lowered by exit, so zero means nothing blocking overlaps the
    /// scanner.
    /// </summary>
    int hits;
    /// <summary>
    /// A parking spot off the board, where the scanner should touch nothing while hits is cleared.
    /// </summary>
    Vector3 defaultPosition = new Vector3(100, 100, 100);

    // Use this for initialization
    void Start()
    {

    }

    public bool ScanPosition(Vector3 position)
    {
        Reset();

        transform.position = position;

        // Reads hits at the moment of the call, just after the move.
        return hits == 0;
    }

    public void GetFreePositionInCenter(Action<Vector3> callback)
    {
        StartCoroutine(ScanCenter((pos) =>
        {
            callback(pos);
            StartCoroutine(Scanned());
        }));
    }

    public void GetFreePositionOnSide(int side, Action<Vector3> callback)
    {
        // The scanner is made 25% larger for side searches, and the scaling adds up if this is
        // called more than once.
        transform.localScale = transform.localScale * 1.25f;
        StartCoroutine(ScanSide(side, (pos) =>
        {
            callback(pos);
            StartCoroutine(Scanned());
        }));
    }

    IEnumerator ScanCenter(Action<Vector3> callback)
    {
        Reset();

        float speed = .001f;
        float freq = 30;

        Vector3 pos = Vector3.zero;
        transform.position = pos;

        Vector3 calculatedPos = Vector3.zero;

        // The pause after placing the scanner at the origin lets the trigger callbacks record what
        // overlaps the center.
        yield return new WaitForSeconds(.4f);

        float t = 0f;
        // The scanner spirals outward with a radius that starts at 0.001 and grows by the frame
        // time each frame; it stops at the first free spot or once it is 3 units out, and then
        // reports zero because nothing was found.
        while (Vector3.Distance(transform.position, Vector3.zero) < 3f)
        {
            t += Time.deltaTime;
            pos.x = speed * Mathf.Cos(Time.time * freq);
            pos.y = speed * Mathf.Sin(Time.time * freq);
            speed += Time.deltaTime;

            transform.position = pos;

            if (hits == 0)
            {
                calculatedPos = transform.position;
                break;
            }
            yield return null;
        }

        callback(calculatedPos);
        transform.position = calculatedPos;
    }

    IEnumerator ScanSide(int side, Action<Vector3> callBack)
    {
        Reset();

        List<Vector3> freePositions = new List<Vector3>();

        Vector3 pos = mc.bc.GetStartCornerForSide(side);
        Vector3 endPos = mc.bc.GetEndCornerForSide(side);

        transform.position = pos;

        yield return new WaitForSeconds(.2f);

        float t = 0f;
        while (true)
        {
            t += Time.deltaTime;
            // The lerp uses a factor that grows over time, so the scanner speeds up toward the end
            // corner; every frame with no overlap adds a candidate.
            transform.position = Vector3.Lerp(transform.position, endPos, t * 0.1f);
            if (hits == 0)
            {
                freePositions.Add(transform.position);
            }

            if (Vector3.Distance(transform.position, endPos) < 0.1f) { break; }
            yield return null;
        }

        callBack(CalculatePositionForSide(freePositions, side));
        Reset();
        yield return null;
    }

    Vector3 CalculatePositionForSide(List<Vector3> freePositions, int side)
    {
        // With no free candidates the side search reports the board origin.
        if (freePositions.Count == 0) { return Vector3.zero; }
        int i = 0;
        float center = 0f;
        float minDistance = float.PositiveInfinity;
        for (int j = 0; j < freePositions.Count; j++)
        {
            float f = freePositions[j].x;
            // Picks the candidate closest to the middle of the side, measured on x for the top and
            // bottom sides and on y for left and right: free x values of -0.8, 0.3 and 1.2 give
            // 0.3.
            if (side == Player.Side.RIGHT || side == Player.Side.LEFT)
            {
                f = freePositions[j].y;
            }
            float distance = Mathf.Abs(f - center);
            if (distance < minDistance)
            {
                minDistance = distance;
                i = j;
            }
        }
        return freePositions[i];
    }

    IEnumerator Scanned()
    {
        yield return new WaitForSeconds(5);
        Destroy(transform.gameObject);
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        // Strikers do not block, so a spot may overlap a striker; another scanner does block.
        if ((col.tag == "Coin" && col.GetComponent<CoinController>().coinType != CoinController.CoinType.STRIKER) || col.tag == "Scanner")
        {
            hits++;
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if ((col.tag == "Coin" && col.GetComponent<CoinController>().coinType != CoinController.CoinType.STRIKER) || col.tag == "Scanner")
        {
            hits--;
        }
    }

    private void Reset()
    {
        transform.position = defaultPosition;
        hits = 0;
    }
}

/*
 * Watches its trigger for objects tagged "Coin". Each entry turns on the edge collider of the
 * HoleBase child and tells the coin it was pocketed, while exits only lower the hit count. Start
 * must run first to find that collider. Reset turns the collider off again, and ResetHeldCoins
 * restarts this hole's coin count.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HoleController : MonoBehaviour
{
    public Vector3 center;
    private int hits;
    private int coinsInside;
    private EdgeCollider2D edgeCollider;
    private GameObject holeBase;

    // Use this for initialization
    void Start()
    {
        center = transform.TransformPoint(new Vector3(0.5f, -0.5f, 0f));
        hits = 0;
        holeBase = transform.Find("HoleBase").gameObject;
        edgeCollider = holeBase.transform.GetComponent<EdgeCollider2D>();
        DisableCollider();
    }

    void EnableCollider(GameObject coin)
    {
        edgeCollider.enabled = true;
        coinsInside++;
        // The value grows with each coin held: the first gives 3, the second 6 and the third 9,
        // until ResetHeldCoins zeroes the count.
        coin.GetComponent<CoinController>().Pocketed(coinsInside*3);
    }

    void DisableCollider()
    {
        if (edgeCollider == null)
        {
            return;
        }
        edgeCollider.enabled = false;
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.tag != "Coin")
        {
            return;
        }
        hits++;

        if (hits > 0)
        {
            EnableCollider(col.gameObject);
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        if (col.tag != "Coin")
        {
            return;
        }

        hits--;
    }

    public void Reset()
    {
        DisableCollider();
    }

    public void ResetHeldCoins()
    {
        coinsInside = 0;
    }
}

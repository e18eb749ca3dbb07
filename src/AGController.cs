/*
 * Base component with shared helpers: it maps the pointer to a world point, loads and names prefab
 * instances from Resources, and provides coroutines that ease a transform's scale, position or
 * rotation, or a sprite's colour, toward a target. The caller must start each coroutine with
 * StartCoroutine, and it reports completion by passing true to its callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class AGController : MonoBehaviour
{
	public Vector3 GetMousePosition()
	{
		// ScreenToWorldPoint returns a point on the camera's own plane, so z is then forced to 0
		// to put the point on the board plane.
		Vector3 result = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		result.z = 0f;
		return result;
	}

	public IEnumerator AnimateScale(Transform trn, Vector3 scl, float speedMultiplier, Action<bool> callback)
	{
		// The Lerp fraction is t times speedMultiplier, and t keeps growing, so each frame closes
		// more of the remaining gap. With speed 5 at 60 fps the first step covers about 8% of the
		// gap, and once t reaches 0.2 the fraction clamps to 1 and the target is reached. The loop
		// stops within the threshold, and the final assignment then snaps to the exact value.
		float t = 0f;
		while (true)
		{
			t += Time.deltaTime;
			trn.localScale = Vector3.Lerp(trn.localScale, scl, t * speedMultiplier);
			if (Vector3.Distance(trn.localScale, scl) < 0.1f)
			{
				break;
			}
			yield return null;
		}
		trn.localScale = scl;
		callback(true);
		yield break;
	}

	public IEnumerator AnimatePosition(Transform trn, Vector3 to, float speedMultiplier, Action<bool> callBack)
	{
		float t = 0f;
		while (true)
		{
			t += Time.deltaTime;
			trn.position = Vector3.Lerp(trn.position, to, t * speedMultiplier);
			if (Vector3.Distance(trn.position, to) < 0.02f)
			{
				break;
			}
			yield return null;
		}
		trn.position = to;
		callBack(true);
		yield break;
	}

	public IEnumerator AnimateRotation(Transform trn, Quaternion to, float speedMultiplier, Action<bool> callBack)
	{
		float t = 0f;
		while (true)
		{
			t += Time.deltaTime;
			trn.rotation = Quaternion.Lerp(trn.rotation, to, t * speedMultiplier);
			if (Vector3.Distance(trn.rotation.eulerAngles, to.eulerAngles) < 0.1f)
			{
				break;
			}
			yield return null;
		}
		trn.rotation = to;
		callBack(true);
		yield break;
	}

	public IEnumerator AnimateColorChange(SpriteRenderer sr, Color to, float speedMultiplier, Action<bool> callBack)
	{
		float t = 0f;
		while (true)
		{
			t += Time.deltaTime;
			sr.color = Color.Lerp(sr.color, to, t * speedMultiplier);
			// There is no snap after the loop because it exits only when the colour already equals
			// the target.
			if (sr.color == to)
			{
				break;
			}
			yield return null;
		}
		callBack(true);
		yield break;
	}

	public GameObject Spawn(string prefabName, Vector3 pos, Quaternion rot, string name)
	{
		// The path is resolved under a Resources folder and must name a GameObject prefab.
		UnityEngine.Object prefab = Resources.Load(prefabName, typeof(GameObject));
		GameObject instance = UnityEngine.Object.Instantiate(prefab, pos, rot) as GameObject;
		instance.name = name;
		return instance;
	}
}

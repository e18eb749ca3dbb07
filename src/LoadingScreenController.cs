/*
 * The loading popup: a title and a spinner that turns while loading.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenController : CanvasController
{
	private bool loading;

	public void StartLoading(string title)
	{
		transform.Find("Title").GetComponent<Text>().text = title;
		loading = true;
	}

	public void StopLoading()
	{
		loading = false;
	}

	private void Update()
	{
		if (loading)
		{
			transform.Find("Spinner").Rotate(new Vector3(0f, 0f, -360f * Time.deltaTime));
		}
	}
}

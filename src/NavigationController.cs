/*
 * Keeps a static stack of open canvases. Push activates a canvas, fades its group in at twice the
 * scale speed, and calls Opened once it has scaled up; Pop on an empty stack does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class NavigationController
{
	#region Data

	private static Stack<CanvasController> navStack = new Stack<CanvasController>();
	private static float AnimSpeed = 10;

	#endregion

	#region API

	public static void Push(CanvasController cc)
	{
		navStack.Push(cc);

		cc.gameObject.SetActive(true);
		cc.StartCoroutine(Util.FadeCg(cc.GetComponent<CanvasGroup>(), 1, AnimSpeed * 2));
		cc.StartCoroutine(Util.AnimateScale(cc.transform, Vector3.one, AnimSpeed, (done) => {
			cc.Opened();
		}));
	}

	public static void Pop()
	{
		if(navStack.Count == 0)
		{
			return;
		}

		CanvasController cc = navStack.Pop();

		cc.StartCoroutine(Util.FadeCg(cc.GetComponent<CanvasGroup>(), 0, AnimSpeed * 2));
		// After the close animation, the popped canvas gets Closed, the new top gets Opened again,
		// and the popped one is deactivated.
		cc.StartCoroutine(Util.AnimateScale(cc.transform, Vector3.zero, AnimSpeed, (done) => {
			cc.Closed();
			if(navStack.Count > 0)
			{
				navStack.Peek().Opened();
			}
			cc.gameObject.SetActive(false);
		}));
	}

	#endregion
}

/*
 * Base controller for interface screens. It spawns loading and alert prefabs under one shared
 * canvas and animates popups in and out, calling each popup's Opened or Closed hooks when the
 * scale animation finishes. It also prepares local or online match controllers with a prize before
 * loading the game scene. Awake must run before any spawning method, because that is where the
 * canvas reference is found.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CanvasController : AGController
{
    /// <summary>
    /// Static, so every controller shares the canvas found by the most recent Awake.
    /// </summary>
    private static GameObject canvas;
    protected virtual void Awake()
    {
        canvas = GameObject.Find("Canvas");
    }

    protected virtual void Start()
    {

    }

    /// <summary>
    /// The fade and scale coroutines run on the calling controller, not on the popup, so they stop
    /// if the caller is destroyed first.
    /// </summary>
    public void ShowPopup(CanvasController popup)
    {
        StartCoroutine(Util.FadeCg(popup.GetComponent<CanvasGroup>(), 1f, 20f));
        StartCoroutine(Util.AnimateScale(popup.transform, Vector3.one, 10, (done) =>
          {
              popup.Opened();
          }));
    }

    /// <summary>
    /// Closed runs when the scale reaches zero, and the object is then destroyed two seconds later.
    /// </summary>
    public void HidePopup(CanvasController popup)
    {
        StartCoroutine(Util.FadeCg(popup.GetComponent<CanvasGroup>(), 0f, 20f));
        StartCoroutine(Util.AnimateScale(popup.transform, Vector3.zero, 10, (done) =>
          {
              popup.Closed();
              Destroy(popup.gameObject, 2);
          }));
    }

    public void HideLoading()
    {
        LoadingScreenController lsc = (LoadingScreenController)FindObjectOfType(typeof(LoadingScreenController));
        // Returns quietly when no loading screen is active.
        if (lsc == null) { return; }
        HidePopup(lsc);
        lsc.StopLoading();
    }

    public void ShowLoading(string title)
    {
        LoadingScreenController lsc = Spawn("Prefabs/LoadingScreen", Vector3.zero, default(Quaternion), "Loader").GetComponent<LoadingScreenController>();
        // Passing false keeps the prefab's local layout instead of its world position.
        lsc.transform.SetParent(canvas.transform, false);

        ShowPopup(lsc);
        lsc.StartLoading(title);

    }

    public void ShowAlert(string title, string subTitle, string negButtonText,
                          string posButtonText, UnityEngine.Events.UnityAction negEvent, UnityEngine.Events.UnityAction posEvent)
    {
        PopupController pc = Spawn("Prefabs/PopupScreen", Vector3.zero, default(Quaternion), "Popup").GetComponent<PopupController>();
        pc.transform.SetParent(canvas.transform, false);
        pc.SetAlertInfo(title, subTitle, negButtonText, posButtonText, negEvent, posEvent);
        ShowPopup(pc);
    }

    public void ShowAlert(string title, string subTitle, string buttonText, UnityEngine.Events.UnityAction buttonEvent)
    {
        PopupController pc = Spawn("Prefabs/PopupScreen", Vector3.zero, default(Quaternion), "Popup").GetComponent<PopupController>();
        pc.transform.SetParent(canvas.transform, false);
        pc.SetAlertInfo(title, subTitle, buttonText, buttonEvent);
        ShowPopup(pc);
    }


    public void HideAlert()
    {
        // Only the first popup found is hidden, so closing several alerts takes several calls.
        PopupController pc = (PopupController)FindObjectOfType(typeof(PopupController));
        if (pc == null) { return; }
        HidePopup(pc);
    }


    protected void StartMatch(MatchController.MatchType mt, int matchPrize)
    {
        MatchController mc = Spawn("Prefabs/OnlineMatchController", Vector3.zero, transform.rotation, "OMC").GetComponent<MatchController>();
        mc.matchType = mt;
        mc.fakeMatchPrize = matchPrize;
        mc.matchMode = MatchController.MatchMode.ONLINE;
        SceneManager.LoadSceneAsync(Globals.GAME);
    }

    protected void StartOnlineMatch()
    {
        SceneManager.LoadSceneAsync(Globals.GAME);
    }

    protected void StartMatch(MatchController.MatchType mt, List<Player> players, int fakeMatchPrize)
    {
        MatchController mc = Spawn("Prefabs/MatchController", Vector3.zero, transform.rotation, "MC").GetComponent<MatchController>();
        // The prize is set before StartMatch runs, but matchMode is assigned only after StartMatch
        // has returned.
        mc.fakeMatchPrize = fakeMatchPrize;
        mc.StartMatch(mt, players);
        mc.matchMode = MatchController.MatchMode.LOCAL;
        SceneManager.LoadSceneAsync(Globals.GAME);
    }

    /// <summary>
    /// Does not load the scene, so the caller loads it separately, for example with
    /// StartOnlineMatch. The cast on return throws if the prefab's MatchController is not an
    /// OnlineMatchController.
    /// </summary>
    protected OnlineMatchController SpawnOMC(MatchController.MatchType mt, int matchPrize, List<User> users)
    {
        Debug.Log("Spawing OMC");
        MatchController mc = Spawn("Prefabs/OnlineMatchController", Vector3.zero, transform.rotation, "OMC").GetComponent<MatchController>();
        mc.matchType = mt;
        mc.matchedUsers = users;
        mc.matchMode = MatchController.MatchMode.ONLINE;
        mc.fakeMatchPrize = matchPrize;
        return (OnlineMatchController)mc;
    }

    /// <summary>
    /// Closes the screen by popping it from navigation.
    /// </summary>
    public virtual void CrossAction()
    {
        NavigationController.Pop();
    }

    public virtual void Opened()
    {

    }

    public virtual void Closed()
    {

    }

    public virtual void NeutralPopupAction()
    {
        HideAlert();
    }
    public void OnClickAction()
    {

    }
}

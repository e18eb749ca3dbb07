/*
 * Popup that offers sharing and a gold reward for it. A Facebook link share whose callback reports
 * no error, no cancel and no post id calls ShareSuccessful, which posts the user id to the shared
 * endpoint. On a nonzero status, RewardGold then posts the gold addition. On success, the local
 * user is updated, saved and shown on the home screen, and the popup closes. The loading indicator
 * shown at the start of this chain is hidden in each callback branch.
 */
using Facebook.Unity;
using Facebook.MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShareAndEarnPopupController : PopupController
{
    public Texture2D shareImage;    

    private void Start()
    {
        
    }

    public void BackAction()
    {
        HidePopup(this);
    }

    public void WhatsappAction()
    {
        
    }

    public void FbAction()
    {
        string shareLink = Util.GetConfig().ShareLink;

        FB.ShareLink(
            new Uri(shareLink),
            Util.GetConfig().ShareTitle,
            Util.GetConfig().ShareMessage,
            null,
            (IShareResult result) =>
            {
                // Only the last branch rewards; a result carrying a post id is logged but not
                // rewarded.
                if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
                {
                    Debug.Log("ShareLink Error: " + result.Error);
                }
                else if (!String.IsNullOrEmpty(result.PostId))
                {
                    Debug.Log("FB share post id = " + result.PostId);
                }
                else
                {
                    Debug.Log("ShareLink success!");
                    ShareSuccessful();
                }
            });
    }

    public void GenericShareAction()
    {
        // Shares the public shareImage texture with the configured message; no reward follows this
        // path.
        NatShareU.NatShare.ShareImage(shareImage, Util.GetConfig().ShareMessage, null);
    }

    void ShareSuccessful()
    {
        ShowLoading("Rewarding");

        User user = Util.GetCurrentUser();

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("userId", user.id);

        string json = Json.Serialize(dict);

        //post to the API
        StartCoroutine(NetworkController.Post(Globals.SHARED_URL, json, (err, res) => {
            //check if posting is done properly
            if (!String.IsNullOrEmpty(err))
            {
                HideLoading();
                ShowAlert("Couldn't Reward", "Couldn't reward you because of an internal server error - " + err, "Okay", NeutralPopupAction);
            }
            else
            {
                Dictionary<string, object> result = Json.Deserialize(res.text) as Dictionary<string, object>;
                // Status 0 ends the chain after hiding the loader; any other value goes on to
                // credit the configured ShareReward.
                if (int.Parse(result["status"].ToString()) != 0)
                {
                    RewardGold(Util.GetConfig().ShareReward);
                }
                else
                {
                    HideLoading();
                }
            }
        }));
    }

    //REWARD USER
    void RewardGold(int amount)
    {
        User user = Util.GetCurrentUser();

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("userId", user.id);
        dict.Add("goldAddition", amount);

        string json = Json.Serialize(dict);

        StartCoroutine(NetworkController.Post(Globals.USER_GOLD_ADD_URL, json, (err, res) => {
            // The loader is hidden before branching, so each alert below appears without it.
            HideLoading();

            //check if posting is done properly
            if (!String.IsNullOrEmpty(err))
            {
                //show alert
                ShowAlert("Couldn't Reward", "Couldn't reward you because of an internal server error - " + err, "Okay", NeutralPopupAction);
            }
            else
            {
                Dictionary<string, object> result = Json.Deserialize(res.text) as Dictionary<string, object>;
            //parse the data
            if (int.Parse(result["status"].ToString()) != 0)
                {
                    ShowAlert("Rewarded!", "You've been rewarded with " + Util.GetConfig().ShareReward + " Coins.", "Okay", NeutralPopupAction);
                    // Local gold grows by the config's ShareReward, the same value ShareSuccessful
                    // passes in as amount; with a reward of 50, gold 100 becomes 150 before
                    // saving.
                    user.gold += Util.GetConfig().ShareReward;
                    Util.SaveCurrentUser(user);

                    ((HomeScreenController)transform.parent.GetComponent<HomeScreenController>()).SetUserInfo(user);
                    HidePopup(this);
                }
                else
                {
                    // A zero status shows the server's message field in the alert.
                    ShowAlert("Couldn't Reward", "Couldn't reward - " + result["message"], "Okay", NeutralPopupAction);
                }

            }

        }));

        
    }
}

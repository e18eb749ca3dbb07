/*
 * Fills a reusable alert popup with a title, a subtitle and either a negative/positive pair of
 * buttons or a single neutral button. Each SetAlertInfo overload first runs InitData to look up
 * the child components. It then shows the buttons it needs by setting their scale to one and hides
 * the rest with scale zero.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PopupController : CanvasController {

    Image bg;
    Button neutralButton;
    Button negativeButton;
    Button positiveButton;
    Text title;
    Text subTitle;
    Text negativeButtonText;
    Text positiveButtonText;
    Text neutralButtonText;

    private void InitData()
    {
        //find all the components here
        bg = transform.Find("Bg").GetComponent<Image>();
        GameObject popupBox = transform.Find("PopupBox").gameObject;

        GameObject buttons = popupBox.transform.Find("Buttons").gameObject;

        title = popupBox.transform.Find("Title").GetComponent<Text>();
        subTitle = popupBox.transform.Find("SubTitle").GetComponent<Text>();
        neutralButton = buttons.transform.Find("NeutralButton").GetComponent<Button>();
        negativeButton = buttons.transform.Find("NegativeButton").GetComponent<Button>();
        positiveButton = buttons.transform.Find("PositiveButton").GetComponent<Button>();
        neutralButtonText = neutralButton.transform.Find("Text").GetComponent<Text>();
        negativeButtonText = negativeButton.transform.Find("Text").GetComponent<Text>();
        positiveButtonText = positiveButton.transform.Find("Text").GetComponent<Text>();
        
    }


    //Set alert info for a popup with possitive and negative options
    public void SetAlertInfo(string titleText, string subTitleText, string negativeActionText, string positiveActionText, UnityAction negEvent, UnityAction posEvent)
    {
        InitData();
        title.text = titleText;
        subTitle.text = subTitleText;
        negativeButtonText.text = negativeActionText;
        positiveButtonText.text = positiveActionText;

        // Each button is the parent of its label, so scaling the label's parent shows or hides the
        // whole button while its GameObject stays active.
        negativeButtonText.transform.parent.localScale = Vector3.one;
        positiveButtonText.transform.parent.localScale = Vector3.one;
        neutralButtonText.transform.parent.localScale = Vector3.zero;

        // AddListener appends, so listeners from an earlier call on the same popup stay attached
        // alongside these.
        negativeButton.onClick.AddListener(negEvent);
        positiveButton.onClick.AddListener(posEvent);
    }

    //Set alert info for a single neutral ction popup
    public void SetAlertInfo(string titleText, string subTitleText, string neutralActionText, UnityAction neutralEvent)
    {
        InitData();
        title.text = titleText;
        subTitle.text = subTitleText;
        neutralButtonText.text = neutralActionText;

        negativeButtonText.transform.parent.localScale = Vector3.zero;
        positiveButtonText.transform.parent.localScale = Vector3.zero;
        neutralButtonText.transform.parent.localScale = Vector3.one;

        neutralButton.onClick.AddListener(neutralEvent);
    }
}

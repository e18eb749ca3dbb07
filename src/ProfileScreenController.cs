/*
 * Fills the profile dialog from a User, covering picture, name, level, gold, country and flag, and
 * walks the Dialog/BasicInfo hierarchy by child name on every call. The flag comes from a local
 * cache file when one loads; otherwise it is downloaded, cached and shown when the request
 * returns.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ProfileScreenController : CanvasController {
    public void SetUserInfo(User u)
    {
        transform.Find("Dialog").Find("BasicInfo").Find("DpMask").Find("Dp").GetComponent<Image>().sprite = u.GetDp();
        transform.Find("Dialog").Find("BasicInfo").Find("UserName").GetComponent<Text>().text = u.name;

        transform.Find("Dialog").Find("BasicInfo").Find("Info0").Find("UserLevel").GetComponent<Text>().text = u.level.ToString();
        transform.Find("Dialog").Find("BasicInfo").Find("Info1").Find("UserGold").GetComponent<Text>().text = u.gold.ToString();
        transform.Find("Dialog").Find("BasicInfo").Find("Info2").Find("UserTotalEarnings").GetComponent<Text>().text = u.gold.ToString();

        transform.Find("Dialog").Find("BasicInfo").Find("Country").Find("UserCountry").GetComponent<Text>().text = u.country;

        Image flagImage = transform.Find("Dialog").Find("BasicInfo").Find("Country").Find("UserCountryFlag").GetComponent<Image>();
        // For country code "FR" the cache path is IMAGES_URL + "FR.png" and the download path is
        // COUNTRY_FLAGS_API_URL + "FR/shiny/64.png".
        string localFlagUrl = Globals.IMAGES_URL + u.countryCode + ".png";
        Sprite flag = Util.LoadImage(localFlagUrl);
        if(flag == null)
        {
            string flagUrl = Globals.COUNTRY_FLAGS_API_URL + u.countryCode + "/shiny/64.png";           
            StartCoroutine(NetworkController.Get(flagUrl, (err, result) => {
                flag = Util.SaveImage(result.texture, localFlagUrl);
                flagImage.sprite = flag;
            }));
        }
        else
            flagImage.sprite = flag;

        
    }

}

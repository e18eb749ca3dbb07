/*
 * Holds a player's account record, built from a JSON string or a dictionary, and keeps that
 * original dictionary so that Serialized and GetMetadata can copy the current gold and xp back
 * into its metadata before handing it out. The profile picture is saved and loaded at a path made
 * from Globals.IMAGES_URL, the id and ".png".
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.MiniJSON;

[System.Serializable]
public class User
{
    public string id;
    public string name;
    public string email;
    public string dpUrl;
    public string localDpUrl;
    public string country;
    public string countryCode;
    public int gold;
    public int level;
    public float xp;
    public float xpForNextLevel;

    /// <summary>
    /// Set only by Init, so it stays null for a User made with the parameterless constructor, and
    /// Serialized and GetMetadata need one of the other constructors first.
    /// </summary>
    Dictionary<string, object> data;

    public User() { }

    public User(string json)
    {
        Dictionary<string, object> d = Json.Deserialize(json) as Dictionary<string, object>;
        Init(d);
    }

    public User(Dictionary<string, object> data)
    {
        Init(data);
    }

    void Init(Dictionary<string, object> data)
    {
        // A missing "metadata" or "location" entry makes these lookups throw.
        Dictionary<string, object> metadata = data["metadata"] as Dictionary<string, object>, 
            location = metadata["location"] as Dictionary<string, object>;

        id = data["_id"].ToString();
        name = metadata["name"].ToString();
        email = metadata["email"].ToString();
        // Country fields are filled only when latitude parses to non-zero and a "country" key
        // exists, so with latitude "0" both stay null.
        if (float.Parse(location["latitude"].ToString()) != 0 && location.ContainsKey("country"))
        {
            country = location["country"].ToString();
            countryCode = location["countryCode"].ToString();
        }
        gold = int.Parse(metadata["gold"].ToString());
        level = int.Parse(metadata["level"].ToString());
        dpUrl = metadata["dpUrl"].ToString();
        localDpUrl = Globals.IMAGES_URL + this.id + ".png";

        xp = float.Parse(metadata["xp"].ToString());
        xpForNextLevel = float.Parse(metadata["xpForNextLevel"].ToString());

        this.data = data;
    }

    public string Serialized()
    {
        Dictionary<string, object> metadata = this.data["metadata"] as Dictionary<string, object>;
        // Only gold and xp are written back, so level and the other fields are serialized as they
        // were read.
        metadata["gold"] = this.gold;
        metadata["xp"] = this.xp;

        return Json.Serialize(this.data);
    }

    public Dictionary<string, object> GetMetadata()
    {
        // Returns the stored dictionary itself, so a caller's changes also show up in later
        // Serialized output.
        Dictionary<string, object> metadata = this.data["metadata"] as Dictionary<string, object>;
        metadata["xp"] = this.xp;
        metadata["gold"] = this.gold;
        return metadata;
    }

    public void SetDp(Texture2D tex)
    {
        // Rebuilds the path when it is empty, for example on a User made with the parameterless
        // constructor.
        if (string.IsNullOrEmpty(localDpUrl))
            localDpUrl = Globals.IMAGES_URL + this.id + ".png";
        Util.SaveImage(tex, this.localDpUrl);
    }

    public Sprite GetDp()
    {
        return Util.LoadImage(localDpUrl);
    }

    public void SetLocalDpUrl()
    {
    }
}

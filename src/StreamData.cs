/*
 * Holds the state of one game piece and its aiming guide, and converts it to and from SmartFox
 * payloads. There are two layouts. The coin layout, written by GetCoinSFSObject and read back by
 * the SFSObject constructor, uses keys "0" to "8". The wider shot layout from GetSFSObject adds
 * guide transforms under keys "7" to "13". GetCoinString flattens the coin fields into one
 * comma-joined string.
 */
using System;
using Sfs2X.Entities.Data;
using UnityEngine;

[System.Serializable]
public class StreamData {
    private const string SEP = ",";

    /// <summary>
    /// No converter here writes or reads timestamp or name.
    /// </summary>
    public double timestamp;

    public string name;
    public Vector2 position;
    public Quaternion rotation;
    public Vector2 velocity;
    public Vector2 transformPosition;
    public int pocketOrder;
    public int collectOrder;
    public bool isPocketed;
    public bool isOut;
    public int collectedBy;

    public Vector3 positionIndicatorSRScl;
    public Vector3 guideOvalScl;
    public Vector2 guideArrowSize;
    public Vector3 guideArrowSRPos;
    public Quaternion guideArrowSRRot;
    public Quaternion guideTrailRot;
    public bool shotTaken;

    public StreamData() { }

    /// <summary>
    /// Reads only the coin layout; a GetSFSObject payload stores strings under "7" and "8", where
    /// this constructor expects a bool and an int. Rotation is rebuilt from its Euler angles, and
    /// the guide fields keep their defaults.
    /// </summary>
    public StreamData(SFSObject sfsObject) {
        position = Util.StringToVector2(sfsObject.GetUtfString("0"));
        rotation = new Quaternion();
        rotation.eulerAngles = Util.StringToVector3(sfsObject.GetUtfString("1"));
        velocity = Util.StringToVector2(sfsObject.GetUtfString("2"));
        transformPosition = Util.StringToVector2(sfsObject.GetUtfString("3"));
        pocketOrder = sfsObject.GetInt("4");
        collectOrder = sfsObject.GetInt("5");
        isPocketed = sfsObject.GetBool("6");
        isOut = sfsObject.GetBool("7");
        collectedBy = sfsObject.GetInt("8");
    }

    /// <summary>
    /// Fields are appended in a different order from the SFSObject keys: transformPosition comes
    /// last and the two flags are written as 0 or 1. No separator follows the final field.
    /// </summary>
    public string GetCoinString() {
        var stream = string.Empty;
        stream += Util.Vector2ToString(position) + SEP;
        stream += Util.Vector3ToString(rotation.eulerAngles) + SEP;
        stream += Util.Vector2ToString(velocity) + SEP;
        stream += pocketOrder + SEP;
        stream += collectOrder + SEP;
        stream += Convert.ToInt32(isPocketed) + SEP;
        stream += Convert.ToInt32(isOut) + SEP;
        stream += collectedBy + SEP;
        stream += Util.Vector2ToString(transformPosition);

        return stream;
    }

    public SFSObject GetCoinSFSObject() {
        var obj = new SFSObject();
        obj.PutUtfString("0", Util.Vector2ToString(position));
        obj.PutUtfString("1", Util.Vector3ToString(rotation.eulerAngles));
        obj.PutUtfString("2", Util.Vector2ToString(velocity));
        obj.PutUtfString("3", Util.Vector2ToString(transformPosition));
        obj.PutInt("4", pocketOrder);
        obj.PutInt("5", collectOrder);
        obj.PutBool("6", isPocketed);
        obj.PutBool("7", isOut);
        obj.PutInt("8", collectedBy);

        return obj;
    }

    /// <summary>
    /// collectOrder, isOut and collectedBy are not sent, so key "5" stays unused; rotations travel
    /// as strings of their Euler angles.
    /// </summary>
    public SFSObject GetSFSObject() {
        var obj = new SFSObject();
        obj.PutUtfString("0", Util.Vector2ToString(position));
        obj.PutUtfString("1", Util.Vector3ToString(rotation.eulerAngles));
        obj.PutUtfString("2", Util.Vector2ToString(velocity));
        obj.PutUtfString("3", Util.Vector2ToString(transformPosition));
        obj.PutInt("4", pocketOrder);
        obj.PutBool("6", isPocketed);

        obj.PutUtfString("7", Util.Vector3ToString(positionIndicatorSRScl));
        obj.PutUtfString("8", Util.Vector3ToString(guideOvalScl));
        obj.PutUtfString("9", Util.Vector2ToString(guideArrowSize));
        obj.PutUtfString("10", Util.Vector3ToString(guideArrowSRPos));
        obj.PutUtfString("11", Util.Vector3ToString(guideArrowSRRot.eulerAngles));
        obj.PutUtfString("12", Util.Vector3ToString(guideTrailRot.eulerAngles));
        obj.PutBool("13", shotTaken);

        return obj;
    }
}

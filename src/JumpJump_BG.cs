using UnityEngine;
using UnityEngine.SceneManagement;

public class JumpJump_BG : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }
}

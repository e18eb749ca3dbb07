/*
 * Runs the striker tutorial: Start finds the scene objects, builds a single tutorial player on the
 * match controller and shows the positioning hint. An animated hand guides each step, switching
 * between a sideways sweep and a forward drag by handAnimState. The public step methods change the
 * text and the hand. After Shot, it waits three seconds, destroys the match controller object and
 * loads the Menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;
using System;
using System.Collections.Generic;

public class TutorialScreenController : CanvasController
{
    MatchController mc;

    Transform striker;
    Transform hand;
    Text tutorialText;

    float animSpeed = 3;
    float handYAnimMul = 0.02f;
    int handAnimState; //whether hand is moving sideways or forwards


    private void Start()
    {
        InitData();
        // Must follow InitData, which finds the match controller this uses.
        InitPlayer();
        MovementTutorial();
    }

    private void Update()
    {
        Vector3 handPos = hand.transform.position;

        if (handAnimState == 0)
        {
            // Sideways sweep: the target x follows sin(time) times 3, so the hand eases toward
            // positions between -3 and 3.
            handPos.x = Mathf.Sin(Time.time) * animSpeed;
            hand.transform.position = Vector3.Lerp(hand.transform.position, handPos, Time.deltaTime *animSpeed);
        }
        else if(handAnimState == 1)
        {
            // Drag mode steps y by 0.02 per frame and reverses at 3 units below the striker, then
            // reverses again once it rises past 1 unit below, so it bounces between those two
            // depths.
            handPos.y -= handYAnimMul;
            if (handPos.y - striker.position.y <= -3) handYAnimMul *= -1;
            else if (handYAnimMul < 0)
            {
                if (handPos.y - striker.position.y > -1) handYAnimMul *= -1;
            }
            hand.transform.position = handPos;
        }
    }
       
    void InitData()
    {
        mc = GameObject.Find("MC").GetComponent<MatchController>();
        hand = GameObject.Find("Hand").transform;
        tutorialText =  GameObject.Find("TutorialBg").transform.Find("TutorialText").GetComponent<Text>();
    }

    //creat a fake player to control
    void InitPlayer()
    {
        Player p = new Player(false);
        p.color = Globals.TEAM_COLORS[3];
        p.side = Player.Side.BOTTOM;
        p.coinType = CoinController.CoinType.NULL;
        p.isTutorial = true;        

        p.SpawnStriker(mc);
        p.Activate(false);

        mc.bc = GameObject.Find("Board").GetComponent<BoardController>();
        // Starts a freestyle match with only this one player, after the board controller has been
        // assigned.
        mc.StartMatch(MatchController.MatchType.FREESTYLE, new List<Player>() { p });
        striker = p.striker.transform;
    }
      
    void MovementTutorial()
    {
        handAnimState = 0;
        tutorialText.text = "Touch and Drag below the Striker to position.";
    }

    public void StartedStrikerPositioning()
    {
        hand.gameObject.SetActive(false);
    }

    public void SetStrikerPositioned()
    {
        tutorialText.text = "Great! Now let's shoot!\n\nTouch and Drag on the striker to adjust power.";
        ShootTutorial();
    }

    void ShootTutorial()
    {
        hand.gameObject.SetActive(true);
        handAnimState = 1;
        // The start, 0.7 below the striker, lies above the bounce range's upper edge at 1 below,
        // so the hand first moves down.
        hand.transform.position = new Vector3(striker.position.x + 0.1f, striker.position.y - 0.7f, 0);
    }

    public void ShotStarted()
    {
        hand.gameObject.SetActive(false);
        tutorialText.text = "Aim and Lift your finger to Shoot!";
    }

    public void Shot()
    {
        tutorialText.text = "Awesome!\nLet's get into the Game!";
        StartCoroutine(Util.WaitAndExecute(3, (done) =>
        {
            Destroy(mc.gameObject);
            SceneManager.LoadScene("Menu");
        }));        
    }        
}

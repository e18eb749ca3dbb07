/*
 * Drives the offline match setup screen, a three-step wizard of sliding panels: mode (bot or
 * local), match type (freestyle or professional), then player count. Each Set method highlights
 * the chosen button, stores the choice and slides the next panel in, and ConfigBack slides back
 * and clears the earlier choice. The fields local, mt and numPlayersIndex hold the shared state.
 * PlayAction reads them through GenerateFakePlayers to build the roster, then starts the match one
 * second later. InitData must run before any Set method, because they all use the panel references
 * it looks up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Random = UnityEngine.Random;

//handles all the UI stuff related to offline play
public class OfflineScreenController : CanvasController
{
    private bool local; //true if local version is to be played and false for bot
    private List<Player> players;

    RectTransform modeConfig;
    RectTransform mtConfig;
    RectTransform playersConfig;
    Button startButton;
    HomeScreenController homeScreen;

    MatchController.MatchType mt;
    private int numPlayersIndex;

    /// <summary>
    /// Names given to generated players by seat index; GenerateFakePlayers indexes it up to the
    /// player count, at most four.
    /// </summary>
    private string[] alphabets = { "A", "B", "C", "D" };

    protected override void Start()
    {
        InitData();
    }

    void InitData()
    {
        players = new List<Player>();
        homeScreen = GameObject.Find("HomeScreen").GetComponent<HomeScreenController>();
        startButton = transform.Find("StartButton").GetComponent<Button>();

        Transform config = transform.Find("Config");
        modeConfig = config.Find("ModeConfig").GetComponent<RectTransform>();
        mtConfig = config.Find("MatchTypeConfig").GetComponent<RectTransform>();
        playersConfig = config.Find("PlayersConfig").GetComponent<RectTransform>();

        ResetConfigs();
    }

    void ResetConfigs()
    {
        // Off-screen offset for panels not in view; forward transitions later push panels to the
        // negative side and back transitions to the positive side.
        Vector2 awayPos = new Vector2(1000, 0);

        modeConfig.anchoredPosition = Vector2.zero;
        mtConfig.anchoredPosition = awayPos;
        playersConfig.anchoredPosition = awayPos;
        
        SetMode(-1);
        // Index 2 highlights the 3p button, and SetPlayers also enables the start button, so the
        // disabling below must stay after this call.
        SetPlayers(2);

        startButton.interactable = false;
    }
    
    //called when Bot or Local has been selected
    public void SetMode(int mode)
    {
        Image[] imgs = {
            modeConfig.Find("Bot").GetComponent<Image>(),
            modeConfig.Find("Local").GetComponent<Image>(),
        };

        HighlightSelected(imgs, mode);

        // Mode 0 selects bot and 1 local; -1 only clears the highlight, which is how reset and
        // back use it.
        if (mode == -1) return;        
        else if (mode == 0) local = false;
        else if (mode == 1) local = true;

        StartCoroutine(AnimateConfigTransition(modeConfig, mtConfig, -1));
    }

    //called when Freestyle or Professional has been selected
    public void SetMatchType(int type)
    {
        Image[] imgs = {
            mtConfig.Find("FreestyleButton").GetComponent<Image>(),
            mtConfig.Find("ProfessionalButton").GetComponent<Image>(),
        };
        HighlightSelected(imgs, type);

        if (type == -1) return;
        else if (type == 0)
        {
            mt = MatchController.MatchType.FREESTYLE;            
        }
        else if (type == 1) mt = MatchController.MatchType.PROFESSIONAL;        

        // Resets the count selection to index 0 (2p) and shows or hides the 3p button for the
        // newly chosen match type, since SetPlayers reads mt.
        SetPlayers(0);
        StartCoroutine(AnimateConfigTransition(mtConfig, playersConfig, -1));
    }

    //called when num players has been selected
    public void SetPlayers(int num)
    {
        // The index follows the button order below, not the player count: 0 is 2p, 1 is 4p, 2 is
        // 3p, matching the n cases in GenerateFakePlayers.
        numPlayersIndex = num;

        Image[] imgs = new Image[]
        {
            playersConfig.Find("2p").GetComponent<Image>(),
            playersConfig.Find("4p").GetComponent<Image>(),
            playersConfig.Find("3p").GetComponent<Image>()
        };
        
        HighlightSelected(imgs, num);

        players.Clear();

        //no 3p mode in freestyle
        if (mt == MatchController.MatchType.FREESTYLE)
            imgs[2].gameObject.SetActive(false);
        else
            imgs[2].gameObject.SetActive(true);

        if (num == -1) return;

        startButton.interactable = true;
    }

    public void ConfigBack(int level)
    {
        // Level 1 returns from match type to mode and level 2 from player count to match type;
        // both clear the selection on the panel being returned to and disable start.
        if (level == 1)
        {
            StartCoroutine(AnimateConfigTransition(mtConfig, modeConfig, 1));            
            SetMode(-1);
        }
        else if (level == 2)
        {
            StartCoroutine(AnimateConfigTransition(playersConfig, mtConfig, 1));            
            SetMatchType(-1);
        }

        startButton.interactable = false;
    }

    //generate num fake players, their coin type, and randomly placed color from pre-defined colors
    public List<Player> GenerateFakePlayers(int n)
    {
        //generate 4 random numbers without repetitions, 0-3
        List<int> randomNums = new List<int> { 0, 1, 2, 3 };
        // Draws a, b, c, d as a random permutation of 0 to 3 by removing each picked value, so a
        // and b are always distinct color indices; picking index 2 then 0 from {0,1,2,3} gives
        // a=2, b=0.
        int index = Random.Range(0, randomNums.Count);
        int a = randomNums[index];
        randomNums.RemoveAt(index);
        index = Random.Range(0, randomNums.Count);
        int b = randomNums[index];
        randomNums.RemoveAt(index);
        index = Random.Range(0, randomNums.Count);
        int c = randomNums[index];
        randomNums.RemoveAt(index);
        int d = randomNums[0];

        players = new List<Player>();

        if (n == 0)
        {
            //2P mode
            Player p1 = new Player(false);
            p1.side = Player.Side.BOTTOM;
            Player p2 = new Player(false);
            p2.side = Player.Side.TOP;

            // In bot mode only the top seat is a bot; in local mode both seats are human.
            if (!local) p2.isBot = true;
            
            if(mt == MatchController.MatchType.FREESTYLE)
            {
                p1.coinType = CoinController.CoinType.LIGHT;
                p2.coinType = CoinController.CoinType.DARK;
            }

            p1.color = Globals.TEAM_COLORS[a];
            p2.color = Globals.TEAM_COLORS[b];

            players.Add(p1);
            players.Add(p2);
        }
        else if (n == 1)
        {
            //4P mode
            for (int i = 0; i < 4; i++)
            {
                players.Add(new Player(false));
                players[i].side = i;
                if(!local && i != 0) players[i].isBot = true; //only first player is human

                if (mt == MatchController.MatchType.FREESTYLE)
                {
                    // Freestyle 4P pairs seats 0 and 2 as the light team and seats 1 and 3 as the
                    // dark team, each team sharing one random color.
                    if (i % 2 == 0)
                    {
                        //light teams
                        players[i].coinType = CoinController.CoinType.LIGHT;
                        players[i].color = Globals.TEAM_COLORS[a];
                    }                       
                    else
                    {
                        //dark team
                        players[i].coinType = CoinController.CoinType.DARK;
                        players[i].color = Globals.TEAM_COLORS[b];
                    }                       
                }
                else
                    players[i].color = Globals.TEAM_COLORS[i];
            }
        }

        else if (n == 2)
        {
            //3P mode
            for (int i = 0; i < 3; i++)
            {
                // 3P uses the fixed colors 0 to 2 rather than the random indices; its coin types
                // come from the final loop.
                players.Add(new Player(false));
                players[i].side = i;
                players[i].color = Globals.TEAM_COLORS[i];
                if (!local && i != 0)
                    players[i].isBot = true; //only first player is human
            }
        }

        for (int i = 0; i < players.Count; i++)
        {
            //name them A, B, C and D and make them unranked
            players[i].user.name = alphabets[i];
            players[i].user.level = 0;
            // Professional alternates coin types by seat by casting i % 2 to the enum: seats 0 and
            // 2 get the member with value 0, and seats 1 and 3 get the one with value 1.
            if (mt == MatchController.MatchType.PROFESSIONAL) players[i].coinType = (CoinController.CoinType)(i % 2);
        }

        return players;
    }
    
    public void PlayAction()
    {
        // The roster is built now from the current selections, and the closure below captures this
        // list for the delayed StartMatch call.
        List<Player> ps = GenerateFakePlayers(numPlayersIndex);

        //wait and start match controller
        StartCoroutine(Util.WaitAndExecute(1, (done) =>
        {
            StartMatch(mt, ps, 0);
        }));

        //animate the action  
        StartCoroutine(AnimatePlayAction());
    }

    IEnumerator AnimatePlayAction()
    {
        RectTransform startButtonRt = transform.Find("StartButton").GetComponent<RectTransform>();
        Vector2 startButtonPos = new Vector2(0, -1000);

        // Lerp uses t = deltaTime * 5, so at 60 fps t is about 0.083 and the button closes roughly
        // 8% of the remaining gap each frame until Unity's approximate vector equality reports
        // arrival.
        while(startButtonRt.anchoredPosition != startButtonPos)
        {
            startButtonRt.anchoredPosition = Vector2.Lerp(startButtonRt.anchoredPosition, startButtonPos, Time.deltaTime * 5);
            yield return null;
        }
    }

    //set style to selected yellow green button
    void HighlightSelected(Image[] imgs, int selected)
    {
        // A selected value of -1 leaves every button unselected; unselected buttons shrink to 90%
        // scale.
        for (int i = 0; i < imgs.Length; i++)
        {
            if (i != selected)
            {
                imgs[i].sprite = Util.LoadSprite(Globals.SILVER_GREEN_BUTTON_UNSELECTED);
                imgs[i].transform.localScale = Vector2.one * 0.9f;
            }                
            else
            {
                imgs[i].sprite = Util.LoadSprite(Globals.SILVER_GREEN_BUTTON);
                imgs[i].transform.localScale = Vector2.one;
            }                
        }
    }

    //animate config screens
    IEnumerator AnimateConfigTransition(RectTransform fromRt, RectTransform toRt, int dir)
    {
        CanvasGroup fromCg = fromRt.GetComponent<CanvasGroup>();
        CanvasGroup toCg = toRt.GetComponent<CanvasGroup>();

        // The slide starts 0.3 seconds after the call; until then both panels still accept input.
        yield return new WaitForSeconds(0.3f);

        fromCg.interactable = false;
        toCg.interactable = false;

        float speed = 20;
        // dir -1 sends the outgoing panel to x = -1000 and dir 1 sends it to x = 1000; the
        // incoming panel always lands at zero.
        Vector2 awayPos = new Vector2(1000, 0) * dir;

        // The loop stops as soon as either panel reaches its target. With speed 20 at 60 fps, t is
        // about 0.33 per frame; long frames push t past 1, where Vector2.Lerp clamps and snaps to
        // the target.
        while(toRt.anchoredPosition != Vector2.zero && fromRt.anchoredPosition != awayPos)
        {
            fromRt.anchoredPosition = Vector2.Lerp(fromRt.anchoredPosition, awayPos, Time.deltaTime * speed);
            toRt.anchoredPosition = Vector2.Lerp(toRt.anchoredPosition, Vector2.zero, Time.deltaTime * speed);
            yield return null;
        }

        fromCg.interactable = true;
        toCg.interactable = true;
    }
}

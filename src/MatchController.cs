/*
 * Drives a turn-based board match played with coins, a queen and one striker per player.
 * StartMatch stores the players and sets matchStarted. When the Globals.GAME scene loads,
 * OnLevelFinishedLoading finds the screen and board controllers, spawns strikers and calls
 * MatchStart, which animates the opening and starts the first turn timer. A turn ends either when
 * the timer runs out or through TurnComplete, and both paths reach NextPlayer. NextPlayer scores
 * pocketed coins by match type, checks for a win, and then either rewards the result through Won
 * or passes or keeps the turn. ResetForTurn clears the per-turn state (fouls, collected and
 * returned coins, foulReason, shotTaken) before each new timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Facebook.MiniJSON;

public class MatchController : AGController
{
	public bool finished;
	/// <summary>
	/// Gold awarded on a win. When it is zero or less, Won skips every reward and network call; on
	/// a draw it is divided by the player count.
	/// </summary>
	public int fakeMatchPrize;
	public MatchMode matchMode;
	public MatchType matchType;
	public BoardController bc;
	public List<Player> players;
	public MatchScreenController msc;
	public bool shotTaken;
	public List<User> matchedUsers;

    protected bool matchStarted;
    protected bool isDraw;
    /// <summary>
    /// Set by the collection methods when a shot fouls. It is shown once in NextPlayer's turn
    /// message and then cleared by ResetForTurn.
    /// </summary>
    protected string foulReason = string.Empty;
    /// <summary>
    /// Index into players of the player whose turn it is. It is -1 after StartMatch until
    /// MatchStart sets it, and NextPlayer wraps it to 0 when it passes the end.
    /// </summary>
    protected int activePlayer;
    /// <summary>
    /// Coins credited to any player this turn; ResetForTurn empties it.
    /// </summary>
    protected List<CoinController> collectedCoinsInTurn;
    /// <summary>
    /// Coins returned to the board by Foul this turn; ResetForTurn empties it.
    /// </summary>
    protected List<CoinController> coinsPutBackInTurn;
    protected string shotOutcome;
    /// <summary>
    /// Counts put-backs within a turn. Foul passes it to PutBackWithDelay before incrementing it,
    /// and ResetForTurn sets it back to zero.
    /// </summary>
    private int fouls;
    /// <summary>
    /// Last coin credited or held in the current turn. When it is the queen, the next shot in the
    /// same turn must cover it. NextPlayer clears it when the turn passes, and a professional foul
    /// that puts coins back clears it too.
    /// </summary>
    private CoinController lastCoinPocketed;



    private MatchController instance;

    /// <summary>
    /// Keeps the controller alive across scene loads so it is still present when the Globals.GAME
    /// scene finishes loading.
    /// </summary>
    protected virtual void Awake()
    {
        if (instance != null)
        {
            Debug.Log("MC instance != null, destroyng new");
            Destroy(transform.gameObject);
            return;
        }

        Debug.Log("MC instansiated!");
        DontDestroyOnLoad(this.gameObject);
        instance = this;
    }

    protected virtual void Start()
    {

    }

    private void OnEnable()
    {
        //Tell our 'OnLevelFinishedLoading' function to start listening for a scene change as soon as this script is enabled.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    /// <summary>
    /// Unsubscribes so a disabled or destroyed controller no longer reacts to scene loads.
    /// </summary>
    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

    /// <summary>
    /// Reacts only to the game scene, and only after StartMatch has set matchStarted. The canvas
    /// and board must be found before strikers spawn and MatchStart uses them.
    /// </summary>
    private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == Globals.GAME && matchStarted)
        {
            InitData();
            InitPlayers();

            MatchStart(0);
        }
    }

    /// <summary>
    /// Looks up scene objects by name, so the loaded scene must contain objects named Canvas and
    /// Board that carry these components.
    /// </summary>
    protected virtual void InitData()
	{
		msc = GameObject.Find("Canvas").GetComponent<MatchScreenController>();
		bc = GameObject.Find("Board").GetComponent<BoardController>();
	}

	protected void InitPlayers(){
		for (int i = 0; i < players.Count; i++) {
			players [i].SpawnStriker (this);
		}
	}

	/// <summary>
	/// Must be called before the game scene loads, because it only stores state and play begins
	/// from OnLevelFinishedLoading. The coin lists are allocated here because ResetForTurn only
	/// clears them.
	/// </summary>
	public void StartMatch(MatchType mt, List<Player> players){	//Here we start a match lifecycle
		matchType = mt;
		activePlayer = -1;
		matchStarted = true;
		fouls = 0;
        this.players = players;
        finished = false;
        isDraw = false;
        collectedCoinsInTurn = new List<CoinController>();
        coinsPutBackInTurn = new List<CoinController>();
    }

    /// <summary>
    /// Resets the board view for the given player, shows the players and prize, and announces the
    /// breaker. The turn timer starts only after the opening animation finishes.
    /// </summary>
    protected void MatchStart(int activePlayer) {
        this.activePlayer = activePlayer;
        bc.ResetView(GetActivePlayer());

        msc.SetInfo(players, fakeMatchPrize);
        ShowMessage(GetActivePlayer().user.name + " will break!", 3);
        StartCoroutine(AnimateMatchStart((bool done) => {
            StartTimer();
        }));
	}

    /// <summary>
    /// Waits one second, deactivates every player from index 1 onward, then waits another second.
    /// It then activates the active player and hands them control before invoking callback.
    /// </summary>
    protected IEnumerator AnimateMatchStart(Action<bool> callback)
    {
        yield return new WaitForSeconds(1);
        for(int i = 1; i < this.players.Count; i++)
        {
            this.players[i].Deactivate(true);
        }
        yield return new WaitForSeconds(1);
        this.players[this.activePlayer].Activate(false);
        this.players[this.activePlayer].EnableControl();
        callback(true);
    }

    /// <summary>
    /// Acts on the active player; the overload below takes the player explicitly. cancel is stored
    /// on the screen controller before its timer is reset.
    /// </summary>
    public void StopTimer(bool cancel) {
        Player activeP = GetActivePlayer();
        msc.cancelTimer = cancel;
        msc.ResetTimer(activeP);
	}

    protected void StopTimer(bool cancel, Player player)
    {
        msc.cancelTimer = cancel;
        msc.ResetTimer(player);
    }

    /// <summary>
    /// Resets every player's timer without touching cancelTimer.
    /// </summary>
    protected void ResetAllTimers()
    {
        for (int i = 0; i < players.Count; i++)
        {
            msc.ResetTimer(players[i]);
        }
    }

    /// <summary>
    /// Gives the active player a timer with the value 30 on the screen controller. activeP is
    /// captured now, so the callback acts on that player even if the turn has changed. When the
    /// callback reports completion, the player is deactivated, highlights are cleared and
    /// NextPlayer runs as it does after a shot.
    /// </summary>
    protected virtual void StartTimer(){
		Player activeP = GetActivePlayer ();
        StartCoroutine(msc.ActivateTimer(activeP, 30, (bool completed) =>
        {
            StopTimer(false);
            if (completed)
            {
                activeP.Deactivate(true);
                UnhiglightCoins();
                NextPlayer();
            }
        }));
	}
    
    /// <summary>
    /// Cancels the running turn timer so it cannot expire during the shot, clears highlights and
    /// marks the shot. The base version does not use pos or force.
    /// </summary>
    public virtual void ShotTaken(Vector3 pos, Vector3 force){
        StopTimer(true);
        UnhiglightCoins();
        this.shotTaken = true;
    }

    /// <summary>
    /// Waits until no coin is in transit, then hands over to NextPlayer.
    /// </summary>
    public void TurnComplete()
    {
        StartCoroutine(AreAllCoinsStable((bool allStable)=> {
            NextPlayer();
        }));
    }

    /// <summary>
    /// Coins are collected and the win is checked immediately, before waiting for coins to settle,
    /// so scoring uses the pocketed state at call time. A positive collect count keeps the same
    /// player, while zero or less advances activePlayer. Example: with 2 players and activePlayer
    /// 1, a turn that collects nothing makes it 2, which then wraps to 0.
    /// </summary>
    public virtual void NextPlayer(){
        int collectedCoins = CollectCoins();
        
        Player winnerP = DetectWin();

        StartCoroutine(AreAllCoinsStable((bool allStable) =>
        {
            if (winnerP != null)
            {
                Won(GetWinnersSorted(winnerP));
            }
            else
            {
                if (collectedCoins <= 0)
                {
                    // Guards against the -1 index left by StartMatch.
                    if (this.activePlayer > -1)
                    {
                        this.players[this.activePlayer].Deactivate(true);
                    }
                    this.activePlayer++;
                    lastCoinPocketed = null;
                    this.bc.ResetHoles(true);
                }

                if (this.activePlayer >= this.players.Count)
                {
                    this.activePlayer = 0;
                }
                this.players[this.activePlayer].Activate(true);

                string message = string.Empty;

                if (!string.IsNullOrEmpty(this.foulReason))
                {
                    message += "Foul! " + this.foulReason + "\n";
                }

                message += GetActivePlayer().user.name + "'s turn has started.";
                ShowMessage(message, 2);

                // Must run after the message is built, because it wipes foulReason.
                ResetForTurn();
                StartTimer();
            }
        }));
    }

	/// <summary>
	/// Returns the winner, or null. First, in a two-player match where one player quit, the other
	/// wins at once. In professional matches it counts the on-board coins of the active and next
	/// players' coin types, and a player with none left wins, the active player being checked
	/// first. In freestyle matches, only once every coin is off the board, the highest score above
	/// zero wins, and another player with an equal score sets isDraw. Example: scores 7 and 7
	/// return players[0] with isDraw true.
	/// </summary>
	protected Player DetectWin(){
        bool playAlone = false;
        Player remainingPlayer = null;
        if (this.players.Count == 2)
        {
            for (int i = 0; i < this.players.Count; i++)
            {
                if (!this.players[i].quit)
                {
                    remainingPlayer = this.players[i];
                }
                else
                {
                    playAlone = true;
                }
            }
        }

        if(playAlone && remainingPlayer != null)
        {
            return remainingPlayer;
        }

		int activeC = 0;
		int nextC = 0;
		if(this.matchType == MatchType.PROFESSIONAL)
		{
			Player activeP = GetActivePlayer();
			Player nextP = GetNextPlayer();
			List<CoinController> onBoardCoins = this.bc.GetOnBoardCoins ();

			for (int i = 0; i < onBoardCoins.Count; i++)
			{
				if (onBoardCoins [i].coinType == activeP.coinType)
					activeC++;
				else if (onBoardCoins [i].coinType == nextP.coinType)
					nextC++;
			}
            
            if (activeC <= 0){
				return activeP;
			}else if(nextC <= 0){
				return nextP;
			}
		}
		else if(this.matchType == MatchType.FREESTYLE){
            if (this.bc.GetOutOfBoardCoins().Count == this.bc.coins.Count)
            {
                int maxScore = 0;
                Player winner = null;

                for (int i = 0; i < this.players.Count; i++)
                {
                    if (this.players[i].score > maxScore)
                    {
                        maxScore = this.players[i].score;
                        winner = this.players[i];
                    }
                }

                for (int i = 0; i < this.players.Count; i++)
                {
                    if(this.players[i] == winner)
                    {
                        continue;

                    }else if(this.players[i].score == maxScore)
                    {
                        this.isDraw = true;
                        break;
                    }
                }
                return winner;
            }
		}
		return null;
	}

    /// <summary>
    /// Prepares the board for the new active player. It resets the holes, lets each on-board coin
    /// run CheckFoul against that player, and empties all per-turn lists and strings.
    /// </summary>
    protected virtual void ResetForTurn()
    {
        this.fouls = 0;
        this.bc.ResetHoles(false);
        List<CoinController> onBoardCoins = this.bc.GetOnBoardCoins();
        for (int i = 0; i < onBoardCoins.Count; i++)
        {
            onBoardCoins[i].CheckFoul(GetActivePlayer());
        }
        this.collectedCoinsInTurn.Clear();
        this.coinsPutBackInTurn.Clear();

        this.shotTaken = false;
        this.foulReason = string.Empty;
        this.shotOutcome = string.Empty;
	}

    /// <summary>
    /// Builds the result order: the winner first, then the rest by ascending xpAddition. With four
    /// players (three others), the first other player who shares the winner's coinType is also
    /// marked winner and placed second.
    /// </summary>
    public List<Player> GetWinnersSorted(Player winner)
    {
        winner.winner = true;
        User currentUser = Util.GetCurrentUser();
        bool updateOwner = winner.user.id == currentUser.id;
        List<Player> sortedPlayers = new List<Player>();
        sortedPlayers.Add(winner);
        List<Player> others = this.players.OrderBy(o => o.xpAddition).ToList();
        others.Remove(winner);
        if(others.Count == 3)
        {
            for(int i = 0; i < others.Count; i++)
            {
                if(others[i].coinType == winner.coinType)
                {
                    others[i].winner = true;
                    sortedPlayers.Add(others[i]);
                    if (others[i].user.id == currentUser.id)
                        updateOwner = true;
                    others.RemoveAt(i);
                    break;
                }
            }
        }

        sortedPlayers.AddRange(others);
        return sortedPlayers;
    }

    /// <summary>
    /// Shows the result and marks the match finished, then pays rewards only when fakeMatchPrize is
    /// positive. The current user is rewarded if listed first, or second in a four-player
    /// professional match. Example: a prize of 100 in a draw between 2 players pays 50. Local gold
    /// and xp are saved before the server calls; one other player then receives xp, plus the same
    /// gold only on a draw.
    /// </summary>
    public virtual void Won(List<Player> sortedPs){
        string message = this.isDraw ? "It's a Draw!" : "Well Played!";
        this.msc.Won(sortedPs, message, this.isDraw);
        this.finished = true;

        if(fakeMatchPrize > 0)
        {
            User user = Util.GetCurrentUser();

            int goldReward = this.fakeMatchPrize;
            if (this.isDraw)
            {
                goldReward = goldReward / this.players.Count;
            }

            Debug.Log("IsDraw: "+isDraw);

            bool reward = false;
            if (sortedPs[0].user.id == user.id)
            {
                reward = true;
            }
            else if (this.matchType == MatchType.PROFESSIONAL && players.Count == 4 && sortedPs[1].user.id == user.id)
            {
                reward = true;
            }
            
            if (reward)
            {
                Player me = null;
                Player otherP = null;
                // otherP ends up as the last player in the list who is not the current user.
                for (int i = 0; i < this.players.Count; i++)
                {
                    if(this.players[i].user.id == user.id)
                    {
                        me = this.players[i];
                    }
                    else
                    {
                        otherP = this.players[i];
                    }
                }

                Debug.Log("Gold reward = "+ goldReward);

                user.gold += goldReward;
                user.xp += me.xpAddition;
                Util.SaveCurrentUser(user);
                // The other player's reward is posted only after the current user's requests
                // return.
                this.RewardUser(user.id, goldReward, me.xpAddition, (bool rewarded) =>
                {
                    int otherG = 0;
                    if (this.isDraw)
                    {
                        otherG = goldReward;
                    }
                    Debug.Log("Other reward = " + otherG + " = "+otherP.xpAddition);
                    this.RewardUser(otherP.user.id, otherG, otherP.xpAddition, (bool rewardedOther) =>
                    {
                    });
                });
            }
        }
    }

    /// <summary>
    /// Posts the gold addition, then in its callback posts the xp addition, and finally calls
    /// callback(true). The error arguments are not inspected, so callback receives true once both
    /// posts return.
    /// </summary>
    private void RewardUser(string userId, int gold, int xp, UnityAction<bool> callback)
    {
        Dictionary<string, object> dataG = new Dictionary<string, object>();
        dataG.Add("userId", userId);
        dataG.Add("goldAddition", gold);
        string dataJsonG = Json.Serialize(dataG);

        StartCoroutine(NetworkController.Post(Globals.USER_GOLD_ADD_URL, dataJsonG, (errG, resG) =>
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("userId", userId);
            data.Add("xpAddition", xp);
            string dataJson = Json.Serialize(data);

            StartCoroutine(NetworkController.Post(Globals.USER_XP_ADD_URL, dataJson, (errGG, resGG) =>
            {
                callback(true);
            }));
        }));
    }
	
	/// <summary>
	/// Moves the first queen found to index 0 in place and returns the same list. The queen is
	/// therefore handled first, and lastCoinPocketed ends on a later coin whenever other coins go
	/// in with it.
	/// </summary>
	private List<CoinController> ReorderCoinsInHoles(List<CoinController> coinsInHoles){
        for (int i = 0; i < coinsInHoles.Count; i++){
            if (coinsInHoles[i].coinType == CoinController.CoinType.QUEEN){
                CoinController queen = coinsInHoles[i];
                coinsInHoles.RemoveAt(i);
                coinsInHoles.Insert(0, queen);
                break;
            }
        }
		return coinsInHoles;
	}

	/// <summary>
	/// Gathers coins that are pocketed but not yet out and hands them to the rule set for the match
	/// type; any type other than PROFESSIONAL uses freestyle rules. NextPlayer uses the returned
	/// count to decide whether the turn continues.
	/// </summary>
	protected int CollectCoins(){
		List<CoinController> coinsInHoles = new List<CoinController>();
		List<CoinController> onBoardCoins = this.bc.GetOnBoardCoins ();
		for(int i = 0; i < onBoardCoins.Count; i++){
			if (onBoardCoins [i].isPocketed && !onBoardCoins [i].isOut) {
				coinsInHoles.Add (onBoardCoins [i]);
			}
		}

		int collectCount = 0;
		if(this.matchType == MatchType.PROFESSIONAL){
			collectCount = ProfessionalMatchTypeCollection (coinsInHoles);
		}else{
			collectCount = FreestyleMatchTypeCollection (coinsInHoles);
        }
        return collectCount;
	}
    /// <summary>
    /// Freestyle rules: any non-queen coin scores for the shooter. A foul is a pocketed striker, a
    /// first hit on a foul-line coin, or, when the queen must be pocketed, a first hit on anything
    /// else, and pocketing a non-queen coin at that point is also a foul. A queen pocketed alone is
    /// held with physics off until a later shot in the same turn covers it with another coin.
    /// </summary>
    private int FreestyleMatchTypeCollection(List<CoinController> coinsInHoles)
    {
        int collect = 0;

        Player player = GetActivePlayer();
       
        bool hasQueen = false;
        // True when the previous scoring shot of this turn ended with the queen, which therefore
        // still awaits a cover.
        bool queenWasPocketed = lastCoinPocketed!=null && lastCoinPocketed.coinType == CoinController.CoinType.QUEEN;
        bool mustPocketQueen = MustPocketQueen() && !queenWasPocketed;
        int remainingCoins = 0;

        CoinController hitCoin = player.striker.GetFirstHit();
        bool hitFoulCoin = hitCoin != null && hitCoin.onFoul;
        bool toughtOtherFirst = mustPocketQueen && hitCoin != null && !(hitCoin.coinType == CoinController.CoinType.QUEEN);
        bool strikerPocketed = isStrikerPocketed();

        bool foul = strikerPocketed || hitFoulCoin || toughtOtherFirst;

        if (strikerPocketed)
        {
            this.foulReason = "Striker was pocketed.";
        }
        else if (hitFoulCoin)
        {
            this.foulReason = "A coin on foul line was hit first.";
        }

        // Checked separately so this reason replaces a striker or foul-line reason set above.
        if (toughtOtherFirst)
        {
            this.foulReason = "The last cover was hit first.";
        }

        coinsInHoles = ReorderCoinsInHoles(coinsInHoles);
        for (int i = 0; i < coinsInHoles.Count; i++)
        {
            if (coinsInHoles[i].coinType == CoinController.CoinType.QUEEN)
            {
                if (!queenWasPocketed)
                {
                    hasQueen = true;
                }
                
            }
            else {
                if (mustPocketQueen)
                {
                    foul = true;
                }
                // Counts covering coins: non-queen coins pocketed together with the queen, or
                // after it went in on an earlier shot.
                if ((hasQueen || queenWasPocketed))
                {
                    remainingCoins++;
                }
            }
        }

        for(int i = 0; i < coinsInHoles.Count; i++)
        {
            // Everything pocketed goes back on a foul, or when the queen awaited a cover and no
            // other coin went in.
            if (foul || (queenWasPocketed && remainingCoins == 0))
            {
                Foul(coinsInHoles[i], player);
            }
            else
            {
                // A queen with no cover this shot is held out of play instead of scored, and it is
                // still counted so the turn continues.
                if(hasQueen && coinsInHoles[i].coinType == CoinController.CoinType.QUEEN && remainingCoins == 0)
                {
                    coinsInHoles[i].DisablePhysics();
                }
                else
                {
                    CollectCoin(coinsInHoles[i], GetActivePlayer());
                }

                this.lastCoinPocketed = coinsInHoles[i];
                collect++;
            }
        }

        // A foul also costs the shooter a held coin: the result of RemoveSmallestCoin, if any,
        // goes back to the board.
        if (foul)
        {
            
            CoinController coin = player.RemoveSmallestCoin();
            if(coin != null)
            {
                Foul(coin, player);

            }
        }

        return collect;
    }

    /// <summary>
    /// Professional rules: each player owns a coinType. Fouls are the same as in freestyle, plus
    /// pocketing an own coin while the queen must be taken first. Opponent coins go to the next
    /// player and subtract one from the count, so a shot that sinks only opponent coins returns
    /// zero and passes the turn. Example: an own coin plus an opponent coin gives 2 minus 1, so the
    /// turn continues.
    /// </summary>
    private int ProfessionalMatchTypeCollection(List<CoinController> coinsInHoles)
    {
        int collect = 0;

        Player player = GetActivePlayer();

        bool queenPocketed = false;
        bool hasQueen = false;
        bool queenWasPocketed = lastCoinPocketed != null && lastCoinPocketed.coinType == CoinController.CoinType.QUEEN;
        bool mustPocketQueen = MustPocketQueen() && !queenWasPocketed;
        int remainingCoins = 0;

        CoinController hitCoin = player.striker.GetFirstHit();
        bool hitFoulCoin = hitCoin != null && hitCoin.onFoul;
        bool toughtOtherFirst = mustPocketQueen && hitCoin != null && !(hitCoin.coinType == CoinController.CoinType.QUEEN);
        bool strikerPocketed = isStrikerPocketed();

        bool foul = strikerPocketed || hitFoulCoin || toughtOtherFirst;

        if (strikerPocketed)
        {
            this.foulReason = "Striker was pocketed.";

        }else if (hitFoulCoin)
        {
            this.foulReason = "A coin on foul line was hit first.";
        }

        if (toughtOtherFirst)
        {
            this.foulReason = "The last cover was hit first.";
        }

        coinsInHoles = ReorderCoinsInHoles(coinsInHoles);

        for (int i = 0; i < coinsInHoles.Count; i++)
        {
            // Own coins count as cover; if a queen was awaiting cover, an own coin sets
            // queenPocketed.
            if(coinsInHoles[i].coinType == this.players[this.activePlayer].coinType)
            {
                if (mustPocketQueen)
                {
                    foul = true;
                }
                if (queenWasPocketed)
                {
                    queenPocketed = true;
                }
                remainingCoins++;
            }
            else if (coinsInHoles[i].coinType == CoinController.CoinType.QUEEN)
            {
                hasQueen = true;
            }
        }

        for (int i = 0; i < coinsInHoles.Count; i++)
        {
            // Everything goes back on a foul, or when a queen awaiting cover got no own coin this
            // shot.
            if (foul || (queenWasPocketed && !queenPocketed))
            {
                Foul(coinsInHoles[i], GetActivePlayer());
                this.lastCoinPocketed = null;
            }
            else
            {
                this.lastCoinPocketed = coinsInHoles[i];
                collect++;

                // A queen sunk together with an own coin, or while queenPocketed is set, is
                // credited to the shooter immediately.
                if(hasQueen && coinsInHoles[i].coinType == CoinController.CoinType.QUEEN)
                {
                    if (queenPocketed || remainingCoins > 0)
                    {
                        Debug.Log("Take the queen");
                        CollectCoin(coinsInHoles[i], GetActivePlayer());
                        continue;
                    }
                    
                }

                // A queen sunk with no own coin is held with physics off until it is covered.
                if (hasQueen && coinsInHoles[i].coinType == CoinController.CoinType.QUEEN && !queenPocketed)
                {
                    coinsInHoles[i].DisablePhysics();
                }
                else {
                    Player targetPlayer = GetActivePlayer();
                    // Coins not of the shooter's type are credited to the next player and removed
                    // from the count.
                    if (coinsInHoles[i].coinType != GetActivePlayer().coinType)
                    {
                        targetPlayer = GetNextPlayer();
                        collect--;
                    }
                    CollectCoin(coinsInHoles[i], targetPlayer);
                }
            }
        }

        if (foul)
        {
            // Penalty: the result of RemoveCoin, if any, goes back to the board.
            CoinController coin = players[activePlayer].RemoveCoin();
            if (coin != null)
            {
                Foul(coin, GetActivePlayer());
            }
        }

        return collect;
    }
	
	/// <summary>
	/// The board slot comes from the player's coin count before the coin is added, so a player's
	/// first coin uses slot 0.
	/// </summary>
	protected void CollectCoin(CoinController coin, Player player){
        int previousScore = player.score;
		Vector3 pos = this.bc.GetBoardPositionForCoin (player.side, player.coins.Count);
		player.AddCoin (coin);
		coin.Collect (pos, player);
		this.msc.UpdateScore (player, player.score);
        this.collectedCoinsInTurn.Add(coin);
	}
	
	/// <summary>
	/// Returns the coin to the board, placing out coins at the active player's side and others with
	/// -1. fouls is read before it is incremented, so successive put-backs in one turn receive 0,
	/// 1, 2 and so on. Returns the coin's scoreValue.
	/// </summary>
	protected int Foul(CoinController coin, Player player){
		int position = coin.isOut ? GetActivePlayer().side : -1;
		StartCoroutine (coin.PutBackWithDelay (position, fouls));
		fouls++;
		this.msc.UpdateScore (player, player.score);
        this.coinsPutBackInTurn.Add(coin);
        return coin.scoreValue;
	}

	/// <summary>
	/// True when the queen is on the board and at most one counted coin remains. Professional
	/// matches count the active player's coinType, and freestyle matches count all non-queen coins.
	/// Example: in professional, one own coin plus the queen gives 1 &lt;= 1, so the result is
	/// true.
	/// </summary>
	public bool MustPocketQueen(){
		List<CoinController> onBoardCoins = this.bc.GetOnBoardCoins ();
        int remaining = 0;
        bool hasQueen = false;
		for (int i = 0; i < onBoardCoins.Count; i++) {
            if (this.matchType == MatchType.PROFESSIONAL && onBoardCoins[i].coinType == this.players[this.activePlayer].coinType)
            {
                remaining++;
            }else if (this.matchType == MatchType.FREESTYLE && onBoardCoins[i].coinType != CoinController.CoinType.QUEEN)
            {
                remaining++;
            }
            
            if(onBoardCoins[i].coinType == CoinController.CoinType.QUEEN)
            {
                hasQueen = true;
            }
        }
        return remaining <= 1 && hasQueen;
	}
	
	private bool isStrikerPocketed(){
		return GetActivePlayer().striker.isPocketed;
	}
	
	/// <summary>
	/// True when fewer than three on-board coins are not out and an unpocketed queen remains.
	/// </summary>
	private bool isLastQueen(){
		List<CoinController> onBoardCoins = this.bc.GetOnBoardCoins ();
        int totalCoins = onBoardCoins.Count;

        bool hasQueen = false;
		for (int i = 0; i < onBoardCoins.Count; i++) {
            if (onBoardCoins[i].isOut)
            {
                totalCoins--;
            }
			if(onBoardCoins[i].coinType == CoinController.CoinType.QUEEN && !onBoardCoins[i].isPocketed) {
				hasQueen = true;
			}
		}

        return totalCoins < 3 && hasQueen;
	}

    /// <summary>
    /// Marks the match finished and destroys this object before loading the menu scene
    /// asynchronously; OnDestroy then stops its coroutines.
    /// </summary>
    public virtual void Exit()
    {
        this.finished = true;
        Destroy(transform.gameObject);
        SceneManager.LoadSceneAsync(Globals.MENU);
    }

    public List<Player> GetAllPlayers(){
		return this.players;
	}

    public void SetPlayers(List<Player> ps)
    {
        players = ps;
    }
	
	/// <summary>
	/// activePlayer must be a valid index. Between StartMatch and MatchStart it is -1, and this
	/// call throws.
	/// </summary>
	public Player GetActivePlayer(){
		return this.players [this.activePlayer];
	}
	
	/// <summary>
	/// Wraps past the last player to index 0; for example, 4 players with activePlayer 3 give
	/// players[0].
	/// </summary>
	public Player GetNextPlayer(){
		int next = this.activePlayer + 1;
		if(next >= this.players.Count){
			next = 0;
		}
		return this.players [next];
	}
	
	/// <summary>
	/// Returns the first player on that side, or null if none matches.
	/// </summary>
	public Player GetPlayerBySide(int side){
		for(int i = 0; i < this.players.Count; i++){
			if(this.players[i].side == side){
				return this.players[i];
			}
		}
		return null;
	}
	
	public bool isQueenPocketed(){
		return this.bc.queen.isPocketed;
	}

	protected void DisableAllCoinsPhysics(){
		for (int i = 0; i < this.bc.coins.Count; i++) {
			this.bc.coins[i].DisablePhysics();
		}
	}
	
	protected void EnableAllCoinsPhysics(){
		for (int i = 0; i < this.bc.coins.Count; i++) {
			this.bc.coins[i].EnablePhysics();
		}
	}

    /// <summary>
    /// Polls every 0.1 s until no coin reports inTransit, then calls callback(true). It never
    /// reports false and keeps polling until that happens or the coroutine is stopped.
    /// </summary>
    public IEnumerator AreAllCoinsStable(UnityEngine.Events.UnityAction<bool> callback)
    {
        float t = 0.0f;
        while (true)
        {
            bool allStable = true;
            for (int i = 0; i < this.bc.coins.Count; i++)
            {
                if (this.bc.coins[i].inTransit)
                {
                    allStable = false;
                    break;
                }
            }
            if (allStable)
            {
                callback(true);
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }


    /// <summary>
    /// Uses the same polling as AreAllCoinsStable, but waits for every coin's isStable.
    /// </summary>
    public IEnumerator AreAllCoinsPhysicallyStable(UnityEngine.Events.UnityAction<bool> callback)
    {
        float t = 0.0f;
        while (true)
        {
            bool allStable = true;
            for (int i = 0; i < this.bc.coins.Count; i++)
            {
                if (!this.bc.coins[i].isStable())
                {
                    allStable = false;
                    break;
                }

            }
            if (allStable)
            {
                callback(true);
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// In professional matches the queen is always highlighted when listed, together with the
    /// active player's coins unless the queen must be taken, in which case only the queen is lit.
    /// Freestyle highlights every unpocketed on-board coin. Every highlight uses the active
    /// player's color.
    /// </summary>
    public void HighlightCoins(){
        List<CoinController> onBoardCoins = this.bc.GetUnpocketedOnBoardCoins();

        if (this.matchType == MatchType.PROFESSIONAL)
        {
            
            CoinController.CoinType highlightType = MustPocketQueen() && !this.bc.queen.isPocketed ? CoinController.CoinType.QUEEN : GetActivePlayer().coinType;
            for(int i = 0; i < onBoardCoins.Count; i++)
            {
                if (highlightType == onBoardCoins[i].coinType || onBoardCoins[i].coinType == CoinController.CoinType.QUEEN)
                {
                    onBoardCoins[i].EnableHighlight(true, GetActivePlayer().color);
                }
            }
        }
        else if (this.matchType == MatchType.FREESTYLE)
        {
            for (int i = 0; i < onBoardCoins.Count; i++)
            {
                onBoardCoins[i].EnableHighlight(true, GetActivePlayer().color);
            }
        }
    }

    /// <summary>
    /// Clears highlights on all on-board coins, not only unpocketed ones, so everything
    /// HighlightCoins lit is covered.
    /// </summary>
    public void UnhiglightCoins()
    {
        List<CoinController> onBoardCoins = this.bc.GetOnBoardCoins();
        for (int i = 0; i < onBoardCoins.Count; i++)
        {
            onBoardCoins[i].EnableHighlight(false, GetActivePlayer().color);
        }
    }

    /// <summary>
    /// Stops the timers, stability polls and network chains started on this object so their
    /// callbacks do not run on a destroyed controller.
    /// </summary>
    private void OnDestroy()
    {
        Debug.Log("Destroyeeeeed");
        StopAllCoroutines();
    }

    /// <summary>
    /// Runs the screen controller's message coroutine on this object, so it ends if this controller
    /// is destroyed.
    /// </summary>
    protected void ShowMessage(string message, float delay = 3f)
    {
        StartCoroutine(this.msc.ShowMessage(message, delay));
    }

    public enum MatchMode
    {
        LOCAL,
        ONLINE
    }

    /// <summary>
    /// Selects the rule set in CollectCoins, DetectWin, MustPocketQueen and HighlightCoins; any
    /// value other than PROFESSIONAL collects coins by freestyle rules.
    /// </summary>
    public enum MatchType
    {
        PROFESSIONAL,
        FREESTYLE,
        NULL
    }

    /// <summary>
    /// The base class answers false to this and the following networking queries; they are virtual
    /// so derived controllers can answer differently.
    /// </summary>
    public virtual bool AmIActivePlayer()
    {
        return false;
    }

    public virtual bool AmICurrentPlayer(string userId)
    {
        return false;
    }

    public virtual bool ShouldSend()
    {
        return false;
    }

    public virtual bool ShouldReceive()
    {
        return false;
    }
}

/*
 * Plays a piggy bank reward sequence. At construction it credits the multiplied coin reward to the
 * player's piggy bank. It then drives an intro animation, bursts of sprite coins flying from a HUD
 * image to a target, and an outro before closing. Progress comes from animator state callbacks on
 * a static event: entering the idle state starts the coin bursts, and leaving the outro state
 * raises FinishedEvent and closes the dialog. Timed safety coroutines force the outro and the
 * close if a callback never arrives, and the hasExited flag lets the finish run only once,
 * whichever path gets there first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Mitosis;
using System;
using Quavinix;

public class M3PiggyBankDialog : OverlayUIDialog {

    /// <summary>
    /// Compared against the keys reported by the animation state-change event; a state reporting
    /// any other key is ignored.
    /// </summary>
    private const string ANIM_CALLBACK_KEY_OUTRO = "Piggy_Match3_Outro";
    private const string ANIM_CALLBACK_KEY_IDLE = "Piggy_Match3_Idle";
    /// <summary>
    /// Static, so a subscriber hears the finish of any instance; it is raised at most once per
    /// showing, from OnPiggyBankOutroExited.
    /// </summary>
    public static event Action FinishedEvent;

    public Animator piggybankAnimator;
    public Animator CoinsAnimator;
    public bool DebugShouldPlayOutroAutomatically = true;

    public float outroEnterDelay = 0.5f;

    [Header("Coins Texts")]
    public TextMeshPro CoinsText;
    public TextMeshPro MultiplierAmount;
    public TextMeshPro TotalCoins;

    [Header("Flying Coins")]
    public GameObject coinTarget;
    public float coinScale = 0.5f;

    public EasingUtil.Type easingType;

    /// <summary>
    /// Each stream splits this time evenly across its coins to get each coin's flight time: with
    /// the defaults, 5 / 10 = 0.5 seconds per coin before the random modifier.
    /// </summary>
    public float totalStreamCoinMovementTimeSeconds = 5f;
    public int numCoinsPerStream = 10;
    public int numStreams = 4;
    /// <summary>
    /// A random wait in this range is picked between the starts of consecutive streams.
    /// </summary>
    public float streamDelayMin = 0.1f;
    public float streamDelayMax = 0.3f;

    /// <summary>
    /// A coin's arc height is this base plus a random value in the range below, so 1 to 4 units
    /// with the defaults.
    /// </summary>
    public float baseHeightOffset = 2f;
    public float heightOffsetRandMin = -1f;
    public float heightOffestRandMax = 2f;

    /// <summary>
    /// The wait between coins in one stream is this base plus a random value from the min/max
    /// range, so 0.1 to 0.3 seconds with the defaults.
    /// </summary>
    public float baseDelayToNextCoin = 0.1f;
    public float delayToNextCoinMin;
    public float delayToNextCoinMax = 0.2f;

    /// <summary>
    /// Random amount added to each coin's flight time, so coins in one stream land at slightly
    /// different moments.
    /// </summary>
    public float coinMoveSpeedModifierMin = -0.01f;
    public float coinMoveSpeedModifierMax = 0.1f;
    private int totalCoinsToAward = 0;
    private int currentRollupCount = 0;
    /// <summary>
    /// Integer share of the award per coin; it is set in SpawnBursts and added to
    /// currentRollupCount as each coin lands.
    /// </summary>
    private int rollupAmountPerCoin = 0;
    /// <summary>
    /// Coins that have finished their flight; the outro starts when this count reaches
    /// totalNumberOfCoinsSpawned.
    /// </summary>
    private int totalNumberOfCoinsCompleted = 0;
    private int totalNumberOfCoinsSpawned = 0;

    /// <summary>
    /// Construct fills these three from its data array. The animator is triggered on each coin
    /// spawn, and the image supplies both the coin sprite and the spawn point.
    /// </summary>
    private Animator hudFinaleCoinsAnimator = null;
    private Sprite coinSprite;
    private Image coinImage;
    /// <summary>
    /// Lets the idle-state callback start the coin bursts only once per construction, however many
    /// times the idle state is entered.
    /// </summary>
    private bool hasPlayedCoinAnim = false;
    /// <summary>
    /// Guards OnPiggyBankOutroExited so the finish event and the close happen once, since both the
    /// animator callback and the safety timers can call it.
    /// </summary>
    private bool hasExited = false;
    /// <summary>
    /// Kept so the intro timer can be stopped once the idle state is reached.
    /// </summary>
    private Coroutine introSafetyRoutine = null;




    /// <summary>
    /// Expects data as [coin count (int), HUD coin animator, coin Image]; wrong types throw on the
    /// casts. The award is the multiplier times the count, truncated: 25 coins at 1.5 give 37.5,
    /// stored as 37. The credit is made here and does not wait for the animation.
    /// </summary>
    public override void Construct(object[] data)
    {
        //retrieve data
        int acquiredCoins = (int)data[0];
        hudFinaleCoinsAnimator = (Animator)data[1];
        coinImage = (Image)data[2];
        coinSprite = coinImage.sprite;

        //set data
        float multiplier = GlobalGameDataManager.GlobalCommonData.PiggyBankMultiplier;
        ulong coinsToAdd = (ulong)(multiplier * acquiredCoins);
        totalCoinsToAward = (int)coinsToAdd;

        hasPlayedCoinAnim = false;

        // With no player model loaded, the award is only displayed, not stored.
        if (PlayerDataManager.BasePlayerModel != null)
            PlayerDataManager.BasePlayerModel.IncreaseAmount(MiderelInventoryConstants.PIGGY_BANK_KEY, coinsToAdd);

        //update UI
        if (CoinsText != null)
            CoinsText.text = "+" + acquiredCoins;
        if (MultiplierAmount != null)
            MultiplierAmount.text = "x" + multiplier;
        if (TotalCoins != null)
            TotalCoins.text = "+" + totalCoinsToAward;
    }

    /// <summary>
    /// The static event reports every animator state change, so this keeps only the outro's exit
    /// and the idle state's entry; all other keys and change types are ignored.
    /// </summary>
    private void M3PiggyBankDialog_OnAnyAnimationStateChange(string callbackKey, OnStateChangeCallback.StateChangeEvent typeOfChange)
    {
        if (callbackKey.Equals(ANIM_CALLBACK_KEY_OUTRO) && typeOfChange == OnStateChangeCallback.StateChangeEvent.OnExit)
            OnPiggyBankOutroExited();

        if (callbackKey.Equals(ANIM_CALLBACK_KEY_IDLE) && typeOfChange == OnStateChangeCallback.StateChangeEvent.OnEnter)
            OnPiggyBankIdleEntered();

    }

    #region Lifecyle

    /// <summary>
    /// Subscribes to state callbacks, fires the Intro trigger and clears hasExited so this showing
    /// can finish. The 4-second timer forces the outro and the close if the idle state never starts
    /// the coin sequence.
    /// </summary>
    protected override void InternalShowDialog()
    {
        OnStateChangeCallback.OnAnyAnimationStateChange += M3PiggyBankDialog_OnAnyAnimationStateChange;
        piggybankAnimator.SetTrigger("Intro");
        hasExited = false;

        //safety in case we dont exit
        introSafetyRoutine = StartCoroutine(SafetyExitAfterTime(4f));
    }

    protected override void InternalCloseDialog()
    {
        // Unsubscribes from the static event so a closed dialog stops reacting to other animators'
        // state changes.
        OnStateChangeCallback.OnAnyAnimationStateChange -= M3PiggyBankDialog_OnAnyAnimationStateChange;
    }

    #endregion

    /// <summary>
    /// Starts numStreams concurrent stream coroutines with a random gap between starts. numStreams
    /// and numCoinsPerStream must both be positive, since their product divides the award. With the
    /// defaults, 4 x 10 = 40 coins, and an award of 95 gives 95 / 40 = 2 per coin in integer
    /// division.
    /// </summary>
    IEnumerator SpawnBursts()
    {
        currentRollupCount = 0;

        totalNumberOfCoinsSpawned = numCoinsPerStream * numStreams;
        rollupAmountPerCoin = totalCoinsToAward / totalNumberOfCoinsSpawned;

        for (int i = 0; i < numStreams; ++i)
        {
            StartCoroutine(SpawnCoinsOverTime());
            yield return new WaitForSeconds(UnityEngine.Random.Range(streamDelayMin, streamDelayMax));
        }

    }

    /// <summary>
    /// Spawns numCoinsPerStream sprite coins one at a time, pulsing the HUD animator for each.
    /// Every coin goes to its own MoveCoinOverTime coroutine, and the stream does not wait for it
    /// to land.
    /// </summary>
    IEnumerator SpawnCoinsOverTime()
    {
        int numSpawned = 0;
        float delayToNextCoin = baseDelayToNextCoin;
        float timePerCoin = totalStreamCoinMovementTimeSeconds / numCoinsPerStream;

        while (numSpawned < numCoinsPerStream)
        {
            hudFinaleCoinsAnimator.SetTrigger("coinsHit");

            //spawn in coin
            GameObject coinGO = new GameObject("Piggy Coin");
            SpriteRenderer spriteRenderer = coinGO.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = coinSprite;

            //place the exploded coin onto the HUD
            Vector3 coinPos = coinImage.GetComponent<RectTransform>().TransformPoint(Vector3.zero);
            coinPos.z = -3f;
            coinGO.transform.position = coinPos;
            coinGO.transform.localScale = new Vector3(coinScale, coinScale, coinScale);

            //animate coin
            float finalDuration = timePerCoin + UnityEngine.Random.Range(coinMoveSpeedModifierMin, coinMoveSpeedModifierMax);
            StartCoroutine(MoveCoinOverTime(finalDuration, coinGO));

            numSpawned++;
            delayToNextCoin = baseDelayToNextCoin + UnityEngine.Random.Range(delayToNextCoinMin, delayToNextCoinMax);
            yield return new WaitForSeconds(delayToNextCoin);
        }

        // DONE
        yield return null;
    }

    /// <summary>
    /// Moves one coin from its spawn position to coinTarget over moveTime seconds, then destroys
    /// and counts it. The target position is read once at the start, so a moving target is not
    /// followed.
    /// </summary>
    IEnumerator MoveCoinOverTime(float moveTime, GameObject coin)
    {
        float currentTime = 0f;
        Vector3 startPos = coin.transform.position;
        Vector3 endPos = coinTarget.transform.position;
        Vector3 Displacement = endPos - startPos;
        float HeightOffset = baseHeightOffset + UnityEngine.Random.Range(heightOffsetRandMin, heightOffestRandMax);

        EasingUtil.EasingFunction func = EasingUtil.Get(easingType);

        while (currentTime < moveTime)
        {
            // Sine of 0 to pi across the flight is 0 at start and end and 1 at the midpoint. With
            // a height offset of 3, the coin rides 3 units above the eased path halfway and meets
            // it again on landing.
            float sinX = Mathf.Sin(Mathf.Lerp(0.0f, Mathf.PI, currentTime / moveTime));
            Vector3 linearInterpPosition = EasingUtil.VectorEaser(func, currentTime, startPos, Displacement, moveTime);
            linearInterpPosition.y += sinX * HeightOffset;


            coin.transform.position = linearInterpPosition;
            currentTime += Time.deltaTime;
            yield return null;
        }

        // The loop can end short of moveTime, so the coin is snapped to the target before it is
        // destroyed.
        coin.transform.position = endPos;

        //destroy the coin.
        Destroy(coin);

        totalNumberOfCoinsCompleted += 1;

        currentRollupCount += rollupAmountPerCoin;


        //Once all the coins have completed, play the outro animation
        if (totalNumberOfCoinsCompleted == totalNumberOfCoinsSpawned)
        {
            // The coroutine whose coin brings the count to the total reaches this branch. It shows
            // the full award, waits outroEnterDelay, then fires the outro and a 2-second timer
            // that finishes the dialog if the outro exit callback does not come.
            if (TotalCoins != null)
                TotalCoins.text = "+" + totalCoinsToAward;

            //Wait a tiny bit for the animation to breath
            yield return new WaitForSeconds(outroEnterDelay);

            bool shouldPlayOutro = true;

            if (shouldPlayOutro)
                piggybankAnimator.SetTrigger("Outro");

            //add a final safety for close
            StartCoroutine(SafetyExitAfterTime(2f));
        }
    }

    /// <summary>
    /// Waits, then fires the Outro trigger and finishes the dialog directly. If the dialog has
    /// already finished, the hasExited guard makes the finish do nothing.
    /// </summary>
    IEnumerator SafetyExitAfterTime(float safetyTime)
    {
        yield return new WaitForSeconds(safetyTime);
        piggybankAnimator.SetTrigger("Outro");
        OnPiggyBankOutroExited();
    }

    #region state externals

    /// <summary>
    /// On the first entry to the idle state, starts the coin sequence, cancels the intro timer and
    /// starts a longer timer built from the sequence's maximum delays.
    /// </summary>
    private void OnPiggyBankIdleEntered()
    {
        //dont play idle animation here - the animator itself represents our idle animation

        if (!hasPlayedCoinAnim)
        {
            hasPlayedCoinAnim = true;
            if (CoinsAnimator != null)
                CoinsAnimator.SetTrigger("Intro");

            StartCoroutine(SpawnBursts());

            if (introSafetyRoutine != null)
                StopCoroutine(introSafetyRoutine);

            //add a safety here in case we dont get callback
            StartCoroutine(SafetyExitAfterTime(3f + numStreams * streamDelayMax + numCoinsPerStream * (baseDelayToNextCoin + delayToNextCoinMax) + totalStreamCoinMovementTimeSeconds / numCoinsPerStream + coinMoveSpeedModifierMax + outroEnterDelay));
        }
    }

    /// <summary>
    /// Single finish point for both the outro callback and the safety timers. Later calls do
    /// nothing until the next showing resets hasExited.
    /// </summary>
    private void OnPiggyBankOutroExited()
    {
        if (!hasExited)
        {
            hasExited = true;

            if (FinishedEvent != null)
                FinishedEvent();

            UIDialogManager.CloseDialog(DialogKey);
        }
    }

    #endregion
}

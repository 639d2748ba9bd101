/*
 * Lives dialog with a countdown and buttons for buying, sending and asking for lives. Construct
 * hooks each assigned button, InternalShowDialog starts a five-minute window and picks the full or
 * needed panel from the lives count, and Update rolls the window over and rewrites the countdown.
 * The purchase, send and ask handlers only play a sound and log.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class MoreLivesUIDialog : OverlayUIDialog
{
    public Button _closeButton;
    public Button _purchaseButton;
    public Button _sendLivesButton;
    public Button _askForLivesButton;
    public TextMeshProUGUI _header;
    public TextMeshProUGUI _subtext1;
    public TextMeshProUGUI _subtext2;
    public TextMeshProUGUI _coinAmount;

    public GameObject _fullLivesObject;
    public GameObject _livesNeededObject;

    DateTime _endTime;
    /// <summary>
    /// Length of each countdown window; once it ends, Update starts the next one, so the text loops
    /// every five minutes.
    /// </summary>
    double _interval = 5.0;//in minutes

    public override void Construct()
    {
        // Relies on Unity object truthiness: a button left unassigned or destroyed is skipped
        // rather than hooked.
        if (_closeButton)
        {
            _closeButton.onClick.AddListener(OnClosePressed);
        }
        if (_purchaseButton)
        {
            _purchaseButton.onClick.AddListener(OnPurchasePressed);
        }
        if (_sendLivesButton)
        {
            _sendLivesButton.onClick.AddListener(OnSendLivesPressed);

        }
        if (_askForLivesButton)
        {
            _askForLivesButton.onClick.AddListener(OnAskForLivesPressed);
        }

        UpdateLivesTimer();
    }

    protected override void InternalShowDialog()
    {
        _endTime = DateTime.Now.AddMinutes(_interval);

        int livesToday = (int)Mitosis.PlayerDataManager.BasePlayerModel.TotalAmount(MiderelInventoryConstants.InventoryItemType.Lives.ToString());
        int totalLives = Mitosis.BasePlayerModel.NUM_MAX_LIVES;

        // A count below NUM_MAX_LIVES shows the needed panel and exactly the max shows the full
        // one; a count above the max shows neither, though the header still reads refilled.
        _livesNeededObject.SetActive(livesToday < totalLives);
        _fullLivesObject.SetActive(livesToday == totalLives);

        if (livesToday < totalLives)
        {
            _header.SetText("Get More Lives!");
        }
        else
        {
            _header.SetText("Lives Refilled");
            _subtext2.SetText("You have a full set of lives.  It's time to play!");
        }
    }

    public void Update()
    {
        if (_endTime.Subtract(DateTime.Now).TotalSeconds <= 0)
        {
            _endTime = DateTime.Now.AddMinutes(_interval);
        }
        UpdateLivesTimer();
    }

    public void UpdateLivesTimer()
    {
        if (_subtext1)
        {
            TimeSpan timeLeft = _endTime.Subtract(DateTime.Now);
            // Fields are not padded: 4 minutes 5 seconds left shows as 4:5.
            string countdownText = string.Format("{0}:{1}", timeLeft.Minutes, timeLeft.Seconds);
            string toShow = string.Format("Time to next life:D {0}", countdownText);
            _subtext1.SetText(toShow);
        }
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        Debug.Log("OnClosePressed");
        UIDialogManager.CloseDialog("MoreLivesDialog");
    }

    public void OnPurchasePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
    }

    public void OnSendLivesPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        Debug.Log("OnSendLivesPressed");
    }

    public void OnAskForLivesPressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");

        Debug.Log("OnAskForLivesPressed");
    }
}

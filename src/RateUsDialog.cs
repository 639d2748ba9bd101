/*
 * Runs a five-star rating prompt. Star presses light or dim star animators and enable the rate
 * button. Rating sends four or five stars to the store page, while three or fewer open a support
 * message dialog whose closing also closes this one. The count is logged to analytics. A no-rate
 * button, hidden after the first star press, plays an info animation instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using MiderelGameCore;

public class RateUsDialog : OverlayUIDialog
{
    private const string STORE_URL = "https://play.google.com/store/apps/details?id=com.example.match3";

    public Animator infoText;

    public Button LaterButton;
    public Button RateUsButton;
    public Button NoRateButton;

    public List<Animator> starAnimators;

    /// <summary>
    /// Rebuilt on each showing from the star animators that carry a Button.
    /// </summary>
    private Dictionary<Animator, Button> buttonDictionary = new Dictionary<Animator, Button>();

    /// <summary>
    /// Both hold zero-based indexes into starAnimators, so 0 means the first star and is also the
    /// starting value.
    /// </summary>
    private int selectedStarAmount = 0;
    private int desiredStarAmount = 0;

    #region interface overrides
    //--------------------------------------------------------------------------
    protected override void InternalShowDialog()
    {
        selectedStarAmount = 0;
        desiredStarAmount = 0;
        // Cleared first, because Dictionary.Add throws on a key already present from a previous
        // showing.
        buttonDictionary.Clear();

        // Assumes starAnimators holds at least five entries; fewer throws an index exception.
        for (int i = 0; i < 5; ++i)
        {
            SetupStarButton(starAnimators[i]);
        }

        if (LaterButton != null)
        {
            LaterButton.onClick.AddListener(OnLaterClicked);
        }

        if (RateUsButton != null)
        {
            RateUsButton.onClick.AddListener(OnRateUsClicked);
            // Stays disabled until a star is pressed.
            RateUsButton.interactable = false;
        }

        if (NoRateButton != null)
        {
            NoRateButton.gameObject.SetActive(true);
            NoRateButton.onClick.AddListener(NoRateClicked);
        }
    }

    //--------------------------------------------------------------------------
    private void SetupStarButton(Animator animator)
    {
        if (animator != null)
        {
            Button button = animator.GetComponent<Button>();
            if (button)
            {
                buttonDictionary.Add(animator, button);
            }
        }
    }
    #endregion

    //--------------------------------------------------------------------------
    public void __OnStarClicked(int buttonIndex)
    {
        if (RateUsButton != null)
        {
            RateUsButton.interactable = true;
        }

        // Hide if active
        if (NoRateButton != null)
        {
            NoRateButton.onClick.RemoveListener(NoRateClicked);
            NoRateButton.gameObject.SetActive(false);
        }

        desiredStarAmount = buttonIndex;
        AnimateStar();
    }

    //--------------------------------------------------------------------------
    private void AnimateStar()
    {
        // Ascending lights stars from the current index up to the chosen one inclusive; descending
        // dims from the current index down to just above the chosen one. Example: from 3, pressing
        // 1 dims 3 and 2, leaving 0 and 1 lit. The first star is never dimmed. A press while the
        // index is 0 counts as ascending, and pressing the current star elsewhere changes nothing.
        bool isAscending = (desiredStarAmount > selectedStarAmount || selectedStarAmount == 0);

        int it = selectedStarAmount;
        while (isAscending ? it <= desiredStarAmount : it > desiredStarAmount)
        {
            starAnimators[it].SetBool("starOn", isAscending);
            it += isAscending ? 1 : -1;
        }

        selectedStarAmount = desiredStarAmount;
    }

    //--------------------------------------------------------------------------
    private void OnRateUsClicked()
    {
        // Listeners are removed first, so repeated clicks cannot rate or close twice.
        if (LaterButton != null)
        {
            LaterButton.onClick.RemoveListener(OnLaterClicked);
        }

        if (RateUsButton != null)
        {
            RateUsButton.onClick.RemoveListener(OnRateUsClicked);
        }

        // Turns the zero-based index into a star count for the event: index 3 logs "4".
        int starNumber = selectedStarAmount + 1;
        AnalyticsHelper.LogGenericEvent("crm", "rating", "number_of_stars", starNumber.ToString());

        // An index above 2 means four or five stars.
        if (selectedStarAmount > 2)
        {
            // Go to Rate Page
            UIDialogManager.CloseDialog(DialogKey);
            Application.OpenURL(STORE_URL);
        }
        else
        {
            // Go to Support Mail...
            string title = "OH, NO!";
            string message = "We're so sorry you're having a bad experience. " +
                             "Please write an email describing your issues to:  \n\nsupport@studio.example";
            UIDialogManager.ShowDialog("SupportEmailDialog", new object[] { title, message, "OKAY" });


            // Fetches the support dialog just shown so that closing it also closes this one; if it
            // cannot be found, this dialog stays open.
            SupportEmailDialog emailDialog = UIDialogManager.GetLoadedDialog<SupportEmailDialog>("SupportEmailDialog");
            if (emailDialog != null)
            {
                emailDialog.OnDialogClosed += OnSupportDialogClosed;
            }
        }
    }

    //--------------------------------------------------------------------------
    private void OnLaterClicked()
    {
        if (LaterButton != null)
        {
            LaterButton.onClick.RemoveListener(OnLaterClicked);
        }

        if (RateUsButton != null)
        {
            RateUsButton.onClick.RemoveListener(OnRateUsClicked);
        }

        UIDialogManager.CloseDialog(DialogKey);
    }

    //--------------------------------------------------------------------------
    private void NoRateClicked()
    {
        if (NoRateButton != null)
        {
            NoRateButton.onClick.RemoveListener(NoRateClicked);
        }

        // Hides the button and plays the info text animation; the dialog itself stays open.
        NoRateButton.gameObject.SetActive(false);
        infoText.SetTrigger("playAnimation");
    }

    private void OnSupportDialogClosed()
    {
        UIDialogManager.CloseDialog(DialogKey);
    }
}

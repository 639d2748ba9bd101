/*
 * Plays a conversation chosen by key from the current DecoratorMetaPlayer scene.
 * LoadConversationData builds both heads and shows the first line. Each line then passes through
 * ShowNextLine, which sets the heads and text, and PlayLine, which waits for the typing to end and
 * decides what follows. _conversation, _lineIndex and _onComplete carry state between calls, so
 * ContinueConversation resumes only while a HideUI line has left _conversation set. Each hand-back
 * to the sequence goes through FinishConversation, whether a HideUI line paused the sequence, the
 * lines ran out or the key was unknown.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Mitosis;
using Mitosis.DecoratorMetaGame;
using MiderelGameCore;

/// <summary>
/// Letterboxed conversation between two talking heads: shows a ConversationModel's lines one by
/// one, typed out by a TextTyper under the speaker's name, with the speaker lit and the other head
/// faded. A line moves on by itself once typed (AutoAdvance), waits for a tap (ManualAdvance, or
/// every line when the action asks for manual advance), or hides the UI and hands back to the
/// sequence (HideUI) until ContinueConversation resumes with the next line.
/// </summary>
public class ConversationDialog : OverlayUIDialog
{
    public GameObject LetterBox;
    public GameObject TextBox;
    public TextTyper DialogueText;
    public TextMeshProUGUI CharacterName;
    public Transform LeftHeadAnchor;
    public Transform RightHeadAnchor;

    public float AutoAdvanceDelay = 1.0f;
    public float FadedScale = 0.9f;
    public Color FadedColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    public float TransitionTime = 0.25f;

    /// <summary>
    /// Null before any load and after the last line has played; ContinueConversation then hands
    /// back at once instead of showing a line.
    /// </summary>
    private ConversationModel _conversation;
    private TalkingHeadUI _leftHead;
    private TalkingHeadUI _rightHead;
    private int _lineIndex = -1;
    /// <summary>
    /// Set from the action; when true, every line waits for a tap whatever its own OnComplete says.
    /// </summary>
    private bool _manualAdvance;
    /// <summary>
    /// True only between a fully typed line and the tap that advances it, so a tap while text is
    /// still typing is ignored.
    /// </summary>
    private bool _waitingForTap;
    /// <summary>
    /// Kept so StopLine can cancel a PlayLine that is still watching the typing.
    /// </summary>
    private Coroutine _lineRoutine;
    private Action _onComplete;

    public void LoadConversationData(DecoratorMetaSceneSequenceConversationActionModel model, Action onComplete)
    {
        // Takes the first conversation whose Key matches; with none, the check below logs it and
        // hands straight back to the sequence.
        _conversation = DecoratorMetaPlayer.Instance.Scene.Conversations.Find(conversation => conversation.Key == model.ConversationName);
        _manualAdvance = model.ManualAdvance;
        _onComplete = onComplete;
        _lineIndex = -1;

        if (_conversation == null)
        {
            Debug.LogError("[ConversationDialog] No conversation named " + model.ConversationName);
            FinishConversation();
            return;
        }

        // Heads from an earlier conversation are destroyed first, so only this conversation's two
        // head prefabs end up under the anchors.
        ClearHeads();
        _leftHead = CreateHead(_conversation.LeftTalkingHead, LeftHeadAnchor);
        _rightHead = CreateHead(_conversation.RightTalkingHead, RightHeadAnchor);

        SlideInLetterBox();
        ShowNextLine();
    }

    public void ContinueConversation(Action onComplete)
    {
        // Replaces the callback that the HideUI line already used, so the next hand-back goes to
        // this caller.
        _onComplete = onComplete;

        if (_conversation == null)
        {
            FinishConversation();
            return;
        }

        // The index still points at the line that hid the UI, so ShowNextLine resumes with the
        // line after it.
        SlideInLetterBox();
        ShowNextLine();
    }

    public void SlideInLetterBox()
    {
        if (LetterBox != null)
        {
            LetterBox.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the letterbox, text box and heads, and closes the dialog.
    /// </summary>
    public void RetractAllUI()
    {
        StopLine();
        if (LetterBox != null)
        {
            LetterBox.SetActive(false);
        }
        HideConversationUI();
        UIDialogManager.CloseDialog(DialogKey);
    }

    /// <summary>
    /// Types the current line's text and puts its speaker's name above it.
    /// </summary>
    public void SwapText()
    {
        DialogueLineModel line = CurrentLine();
        if (line == null)
        {
            return;
        }

        if (CharacterName != null)
        {
            // An unknown CharacterKey blanks the name rather than leaving the previous speaker's
            // name showing.
            DialogueCharacterModel character = DecoratorMetaPlayer.Instance.Scene.DialogueCharacters.Find(c => c.Key == line.CharacterKey);
            CharacterName.text = character != null ? character.DisplayName : string.Empty;
        }

        DialogueText.ShowText(line.Text);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        // The flag is set only by PlayLine, so a tap can neither skip the typing nor advance a
        // line that advances by itself.
        if (_waitingForTap)
        {
            _waitingForTap = false;
            ShowNextLine();
        }
    }

    private DialogueLineModel CurrentLine()
    {
        if (_conversation == null || _lineIndex < 0 || _lineIndex >= _conversation.DialogueLines.Count)
        {
            return null;
        }
        return _conversation.DialogueLines[_lineIndex];
    }

    private void ShowNextLine()
    {
        // Stops the previous line's typing watch and clears any tap wait before the index moves.
        StopLine();
        _lineIndex++;

        DialogueLineModel line = CurrentLine();
        // Past the last line: with 3 lines, the fourth call moves the index to 3, CurrentLine
        // gives null and the conversation ends here.
        if (line == null)
        {
            if (_conversation.HideUIOnComplete)
            {
                RetractAllUI();
            }
            // Cleared before the callback, so a ContinueConversation made from it hands back at
            // once instead of reading past the end.
            _conversation = null;
            FinishConversation();
            return;
        }

        if (TextBox != null)
        {
            TextBox.SetActive(true);
        }
        // Both heads get the same speaker key, so the head of the speaking character is lit and
        // the other is faded.
        UpdateHead(_leftHead, line.LeftTalkingHead, line.CharacterKey);
        UpdateHead(_rightHead, line.RightTalkingHead, line.CharacterKey);

        if (line.ShowTaskBanner)
        {
            UIDialogManager.ShowDialog("TaskBannerDialog", line.TaskBanner.TaskID);
        }

        SwapText();
        // SwapText has started the typing; PlayLine only waits for it to finish and then applies
        // the line's end behaviour.
        _lineRoutine = StartCoroutine(PlayLine(line));
    }

    private IEnumerator PlayLine(DialogueLineModel line)
    {
        // The typer adds one letter at a time; the line is done once the whole text shows.
        yield return new WaitUntil(() => DialogueText._textField.text == line.Text);
        _lineRoutine = null;

        // The action's ManualAdvance takes precedence over the line's behaviour; a line set to
        // ManualAdvance waits for a tap too.
        if (_manualAdvance || line.OnCompleteBehavior == DialogueLineModel.OnComplete.ManualAdvance)
        {
            _waitingForTap = true;
        }
        else if (line.OnCompleteBehavior == DialogueLineModel.OnComplete.HideUI)
        {
            // HideUI keeps _conversation and _lineIndex and hides only the text box and heads, so
            // the letterbox stays and ContinueConversation can pick up at the next line.
            HideConversationUI();
            FinishConversation();
        }
        else
        {
            // AutoAdvance, and any other value, moves on after AutoAdvanceDelay seconds (1 by
            // default).
            yield return new WaitForSeconds(AutoAdvanceDelay);
            ShowNextLine();
        }
    }

    private void StopLine()
    {
        _waitingForTap = false;
        if (_lineRoutine != null)
        {
            StopCoroutine(_lineRoutine);
            _lineRoutine = null;
        }
    }

    private void FinishConversation()
    {
        // The field is cleared before the call, so a callback that starts or continues a
        // conversation can set its own callback without this one running again.
        Action onComplete = _onComplete;
        _onComplete = null;
        if (onComplete != null)
        {
            onComplete();
        }
    }

    private void HideConversationUI()
    {
        if (TextBox != null)
        {
            TextBox.SetActive(false);
        }
        if (LeftHeadAnchor != null)
        {
            LeftHeadAnchor.gameObject.SetActive(false);
        }
        if (RightHeadAnchor != null)
        {
            RightHeadAnchor.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A head's UI prefab comes from the "meta" bundle's conversation folder and sits on its
    /// side's anchor; its Animator plays the poses.
    /// </summary>
    private TalkingHeadUI CreateHead(TalkingHeadUIModel model, Transform anchor)
    {
        // The head is returned even without a prefab, keeping its anchor and model so UpdateHead
        // can still show or hide that side.
        TalkingHeadUI head = new TalkingHeadUI();
        head.Model = model;
        head.AnchorTransform = anchor;

        if (!string.IsNullOrEmpty(model.UIPrefab) && anchor != null)
        {
            string path = GlobalGameDataManager.MetaGlobalData.ConversationDialogPrefabPath + "/" + model.UIPrefab;
            // A missing bundle or asset leaves the head without a UI object or animator, so poses
            // and the talking state are skipped for it.
            if (AssetManager.Instance.IsBundleLoaded("meta") && AssetManager.DoesBundleContainAsset("meta", path))
            {
                head.UIObject = Instantiate(AssetManager.LoadAsset<GameObject>("meta", path), anchor);
                head.UIAnimator = head.UIObject.GetComponent<Animator>();
                head.CharacterObject = head.UIObject;
                head.CharacterAnimator = head.UIAnimator;
                head.UIExtended = true;
            }
        }
        return head;
    }

    private void UpdateHead(TalkingHeadUI head, TalkingHeadModel lineHead, string speakerKey)
    {
        if (head.AnchorTransform == null)
        {
            return;
        }

        // The whole anchor is hidden for any state other than Visible, for this line only.
        head.AnchorTransform.gameObject.SetActive(lineHead.State == TalkingHeadModel.CharacterState.Visible);

        // The trigger fires only when the pose changes, so a pose repeated across lines does not
        // replay its animation.
        if (head.CharacterAnimator != null && !string.IsNullOrEmpty(lineHead.CharacterPose) && lineHead.CharacterPose != head.CurrentPose)
        {
            head.CharacterAnimator.SetTrigger(lineHead.CharacterPose);
            head.CurrentPose = lineHead.CharacterPose;
        }

        if (head.CharacterObject != null)
        {
            // Passes whether this head's character is the speaker, along with the faded scale,
            // colour and transition time the head uses.
            head.SetTalkingState(head.Model.CharacterKey == speakerKey, FadedScale, FadedColor, TransitionTime);
        }
    }

    private void ClearHeads()
    {
        foreach (TalkingHeadUI head in new[] { _leftHead, _rightHead })
        {
            if (head != null)
            {
                head.Reset();
                if (head.UIObject != null)
                {
                    // Only the instantiated prefab is destroyed; the anchors stay for the next
                    // conversation's heads.
                    Destroy(head.UIObject);
                }
            }
        }
        _leftHead = null;
        _rightHead = null;
    }

    protected override void InternalCloseDialog()
    {
        // Closing stops a line that is still being typed and clears any tap wait.
        StopLine();
    }
}

/*
 * Picks between default and replacement sprites for a set of Images, and for the pressed state of
 * a set of Buttons, from one Condition result. The condition is evaluated on Start and on each
 * later enable, and each model applies one sprite pair to all its targets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mitosis;
using System;

public class SpriteSwap : MonoBehaviour
{
    public Condition SwapCondition;
    public List<SpriteSwapModel> Swaps = new List<SpriteSwapModel>();

    private bool _isStarted;

    public SpriteSwap()
    {
        SwapCondition = new Condition();
    }

    void Start()
    {
        _isStarted = true;
        Evaluate();
    }

    void OnEnable()
    {
        // The first OnEnable comes before Start, so skipping it avoids a double evaluation at
        // startup.
        if (_isStarted)
        {
            Evaluate();
        }
    }

    private void Evaluate()
    {
        bool EnableValue = SwapCondition.Evaluate();

        foreach (SpriteSwapModel swap in Swaps)
        {
            swap.Swap(EnableValue);
        }
    }
}

[Serializable]
public class SpriteSwapModel
{
    /// <summary>
    /// If I don't set the default image when the swap is false, then there are situations where the swap sprite sticks
    /// </summary>
    public Sprite DefaultImage;
    public Sprite ReplacementImage;
    public Sprite DefaultPressedImage;
    public Sprite ReplacementPressedImage;
    public List<Image> ImagesToSwap = new List<Image>();
    public List<Button> ButtonsToSwap = new List<Button>();


    public void Swap(bool conditionValue)
    {
        foreach (Image vImage in ImagesToSwap)
        {
            if (vImage != null)
            {
                if (conditionValue)
                {
                    // A true result assigns ReplacementImage even when it is null, while a false
                    // result leaves the sprite unchanged if DefaultImage is null.
                    vImage.sprite = ReplacementImage;
                }
                else if (DefaultImage != null)
                {
                    vImage.sprite = DefaultImage;
                }
            }
        }

        foreach (Button vButton in ButtonsToSwap)
        {
            if (vButton != null)
            {
                // spriteState is a struct copy, so it is edited and then assigned back to take
                // effect.
                SpriteState vSpriteState = vButton.spriteState;
                if (conditionValue)
                {
                    vSpriteState.pressedSprite = ReplacementPressedImage;
                }
                else if (DefaultPressedImage != null)
                {
                    vSpriteState.pressedSprite = DefaultPressedImage;
                }
                vButton.spriteState = vSpriteState;
            }
        }
    }
}

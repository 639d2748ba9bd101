/*
 * Builds a friend record from either of two server response shapes and, as part of construction,
 * starts a coroutine on the GiftingManager instance, because FriendModel has no coroutine host of
 * its own. The coroutine downloads the Icon URL into ProfileSprite and then raises OnIconLoaded,
 * whether or not the download succeeded; ProfileSprite stays null until then and after a failed
 * download.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Mitosis;

public class FriendModel
{
    public int ID;
    public string Name = string.Empty;
    public string Icon = string.Empty;
    public bool CanSendGift;
    public bool CanSendRequest;
    public Sprite ProfileSprite;
    /// <summary>
    /// Raised from LoadProfilePicture after the download attempt, so subscribers must check
    /// ProfileSprite for null; when Icon is null or empty the coroutine returns at once and this
    /// never fires.
    /// </summary>
    public Action OnIconLoaded;

    public FriendModel(FriendsEndpointModel.FriendResponseModel Data)
    {
        ID = Data.id;
        Name = Data.name;
        Icon = Data.icon;
        CanSendGift = Data.canSendGift;
        CanSendRequest = Data.canSendRequest;
        BaseManager<GiftingManager>.Instance.StartCoroutine(LoadProfilePicture());
    }

    public FriendModel(GiftsEndpointModel.GiftSenderModel Data)
    {
        ID = Data.id;
        Name = Data.name;
        Icon = Data.icon;
        // Gift senders carry no gift or request flags in their response, so both actions start
        // disabled.
        CanSendGift = false;
        CanSendRequest = false;
        BaseManager<GiftingManager>.Instance.StartCoroutine(LoadProfilePicture());
    }

    IEnumerator LoadProfilePicture()
    {
        if (!string.IsNullOrEmpty(Icon))
        {
            WWW www = new WWW(Icon);
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                Texture2D texture = new Texture2D(4, 4);
                www.LoadImageIntoTexture(texture);
                ProfileSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            }
            else
            {
                ProfileSprite = null;
            }

            if (OnIconLoaded != null)
                OnIconLoaded();
        }
    }



}

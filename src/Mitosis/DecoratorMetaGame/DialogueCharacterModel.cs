/*
 * Serializable character data for dialogue: key, display name, text color, character object key
 * and two banner sprite names. Every field defaults to an empty string, and the copy constructor
 * copies each field from the source. Because all the fields are strings, the copy shares no
 * mutable state with the source.
 */
using System;

namespace Mitosis.DecoratorMetaGame
{
    [Serializable]
    public class DialogueCharacterModel
    {
        public string Key = string.Empty;
        public string DisplayName = string.Empty;
        public string TextColor = string.Empty;

        public string CharacterObjKey = string.Empty;

        public string BannerSpriteName = string.Empty; // this be for the conversation dialog UI
        public string CinematicBannerSpriteName = string.Empty; // this should be 1080x1080 with the characer's whole body

        public DialogueCharacterModel()
        {
            Key = string.Empty;
            DisplayName = string.Empty;
            TextColor = string.Empty;
            CharacterObjKey = string.Empty;

            BannerSpriteName = string.Empty;
            CinematicBannerSpriteName = string.Empty;
        }

        public DialogueCharacterModel(DialogueCharacterModel root)
        {
            Key = root.Key;
            DisplayName = root.DisplayName;
            TextColor = root.TextColor;
            CharacterObjKey = root.CharacterObjKey;
            BannerSpriteName = root.BannerSpriteName;
            CinematicBannerSpriteName = root.CinematicBannerSpriteName;
        }
    }
}

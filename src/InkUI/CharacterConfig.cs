using UnityEngine;

namespace InkUI
{
    /// <summary>
    /// ScriptableObject containing configuration for a single character in the dialogue system.
    /// Defines character identity, display properties, and text color.
    /// </summary>
    [CreateAssetMenu(fileName = "NewCharacterConfig", menuName = "InkUI/Character Config", order = 1)]
    public class CharacterConfig : ScriptableObject
    {
        /// <summary>
        /// Matched as a prefix of each line after "$" is added, so an id that is the start of
        /// another id can claim that character's lines depending on dictionary order.
        /// </summary>
        [Tooltip("Character ID symbol used in ink text (e.g., 'th', 'tw', 'f', 'c')")]
        public string characterId = "";

        [Tooltip("Display name for the character")]
        public string characterName = "";

        /// <summary>
        /// Only RGB goes into the rich-text tag, so any alpha set here has no effect on the
        /// dialogue text.
        /// </summary>
        [Tooltip("Color used for this character's dialogue text")]
        public Color textColor = Color.white;

        [Tooltip("Optional character icon sprite displayed when this character speaks")]
        public Sprite characterIcon;

        /// <summary>
        /// Returns the character symbol prefixed with $ (e.g., "$th", "$tw")
        /// </summary>
        public string Symbol => "$" + characterId;

        /// <summary>
        /// Returns the hex color code without the # symbol (for TMP rich text)
        /// </summary>
        public string ColorHex => ColorUtility.ToHtmlStringRGB(textColor);
    }
}

using System.Collections.Generic;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace InkUI
{
    /// <summary>
    /// Controller for managing Ink story UI components including text, choices, and character dialogue.
    /// Handles parsing character tags and applying appropriate colors, and returns character icon sprites.
    /// </summary>
    public class InkStoryUIController : MonoBehaviour
    {
        // The Ink story JSON file to be played
        public TextAsset inkJSONAsset;

        // Scroll rect containing the story content
        public ScrollRect scrollRect;

        // Content container within the scroll rect where text and buttons are instantiated
        public RectTransform contentContainer;

        // Prefab for instantiating story text (should contain a TMP_Text component)
        public GameObject textPrefab;

        // Prefab for instantiating choice buttons
        public GameObject choiceButtonPrefab;

        // Prefab for the continue button
        public GameObject continueButtonPrefab;
        public GameObject panel;
        public Image characterIconImage; // Image для отображения иконки
        public ScrollingBackground backgroundScrollImage;

        // Array of character configs used for parsing character tags and colors
        public CharacterConfig[] characterConfigs;

        // Vertical spacing between text elements
        public float textSpacing = 10f;

        // Padding around the content (left, right, top, bottom)
        public Vector4 contentPadding = new Vector4(20, 20, 20, 20);

        private Story story;
        /// <summary>
        /// Keyed by Symbol ("$" + characterId); a later config with the same id replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<string, CharacterConfig> characterMap;
        private CharacterConfig currentSpeaker;
        private List<GameObject> textObjects = new List<GameObject>();
        private List<GameObject> choiceButtons = new List<GameObject>();
        private Button continueButton;
        public Story Story => story;
        public CharacterConfig CurrentSpeaker => currentSpeaker;

        // Event emitted after the UI paints content to the screen
        public event System.Action OnStoryContinued;
        public event System.Action OnChoicesAvailable;
        public event System.Action OnPanelOpened;

        /// <summary>
        /// Reads inkJSONAsset.text without a null check, so the asset must be assigned before the
        /// scene starts.
        /// </summary>
        private void Awake()
        {
            BuildCharacterMap();
            SetupContentPadding();

            // Initialize story
            if (panel != null) panel.SetActive(false);
            story = new Story(inkJSONAsset.text);
        }

        /// <summary>
        /// Builds dictionary mapping character symbols to their configs (only for Inspector-assigned configs)
        /// </summary>
        private void BuildCharacterMap()
        {
            // Rebuilt from scratch on each call, so configs removed in the Inspector never linger.
            characterMap = new Dictionary<string, CharacterConfig>();

            if (characterConfigs == null) return;

            foreach (var config in characterConfigs)
            {
                if (config != null && !string.IsNullOrEmpty(config.characterId))
                {
                    // The indexer lets a duplicate id overwrite instead of throwing as Add would.
                    characterMap[config.Symbol] = config;
                }
            }
        }

        private void SetupContentPadding()
        {
            if (contentContainer != null)
            {
                var contentFitter = contentContainer.GetComponent<ContentSizeFitter>();
                if (contentFitter == null)
                {
                    contentFitter = contentContainer.gameObject.AddComponent<ContentSizeFitter>();
                }
                contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                // Assumes the content container already has a VerticalLayoutGroup; without one
                // this throws in Awake.
                contentContainer.GetComponent<VerticalLayoutGroup>().spacing = textSpacing;
            }
        }

        /// <summary>
        /// Choice containers are kept in textObjects, so they are destroyed here along with the
        /// lines.
        /// </summary>
        private void ClearContent()
        {
            foreach (var go in textObjects)
            {
                if (go != null) Destroy(go);
            }
            textObjects.Clear();

            foreach (var btn in choiceButtons)
            {
                if (btn != null) Destroy(btn);
            }
            choiceButtons.Clear();

            currentSpeaker = null;
            UpdateCharacterIcon(null);
        }
        /// <summary>
        /// afterSelection is true only after a choice click, when Ink usually returns the echoed
        /// choice line first and the reply right after it.
        /// </summary>
        private void RefreshView(bool afterSelection = false)
        {
            ClearChoices();

            // When the story cannot continue, nothing is shown and OnStoryContinued is not raised.
            if (!story.canContinue) return;

            // Continue the story
            var text = story.Continue();
            // Skips at most one blank line, if the story goes on after it; a second blank line in
            // a row still reaches DisplayStoryLine, which ignores only an empty string.
            if (string.IsNullOrWhiteSpace(text) && story.canContinue)
            {
                text = story.Continue();
            }

            // Display the line
            DisplayStoryLine(text);
            // Shows one extra line so the choice echo and the reply appear together in a single
            // click.
            if (afterSelection && story.canContinue)
            {
                DisplayStoryLine(story.Continue());
            }

            // Display choices or continue button
            if (story.currentChoices.Count > 0)
            {
                DisplayChoices();
            }
            else if (story.canContinue)
            {
                DisplayContinueButton();
            }

            // Runs after the new elements are added so the scroll and background work from the
            // final content height.
            ScrollToBottom();
            OnStoryContinued?.Invoke();
        }

        
        /// <summary>
        /// Displays a single line of story text with parsed character styling
        /// </summary>
        private void DisplayStoryLine(string text)
        {
            if (string.IsNullOrEmpty(text)) return;

            text = text.Trim();
            // Returns the text unchanged with a null speaker when no symbol matches, which hides
            // the icon.
            string displayText = ParseCharacterText(text, out CharacterConfig speaker);
            currentSpeaker = speaker;

            // Update character icon for current speaker
            UpdateCharacterIcon(speaker);

            CreateTextElement(displayText);
        }

        /// <summary>
        /// Parses character tags from text and applies appropriate styling including name replacement
        /// </summary>
        private string ParseCharacterText(string text, out CharacterConfig speaker)
        {
            speaker = null;

            // Check all configured characters
            foreach (var kvp in characterMap)
            {
                string symbol = kvp.Key;
                CharacterConfig config = kvp.Value;

                // Check if line starts with this symbol
                if (text.StartsWith(symbol))
                {
                    speaker = config;

                    // Remove the symbol and get the actual dialogue
                    string actualDialogue = text.Substring(symbol.Length).TrimStart();

                    // Format: "Name: dialogue" with consistent coloring
                    // Both name and dialogue should be colored the same way
                    return $"<b><color=#{config.ColorHex}>{config.characterName}</color></b>: " +
                           $"<color=#{config.ColorHex}>{actualDialogue}</color>";
                }
            }

            // No character tag found, return unformatted text
            return text;
        }

        /// <summary>
        /// Updates the character icon display
        /// </summary>
        private void UpdateCharacterIcon(CharacterConfig speaker)
        {
            if (characterIconImage == null) return;

            if (speaker != null && speaker.characterIcon != null)
            {
                characterIconImage.sprite = speaker.characterIcon;
                characterIconImage.enabled = true;
            }
            else
            {
                // No character speaker, hide icon
                characterIconImage.enabled = false;
            }
        }

        /// <summary>
        /// Instantiates and configures a text element
        /// </summary>
        private void CreateTextElement(string text)
        {
            if (textPrefab == null || contentContainer == null)
            {
                Debug.LogError("InkStoryUIController: Text prefab or content container not assigned!");
                return;
            }

            // Each line is tracked so ClearContent can remove it when a new thread opens.
            var textObj = Instantiate(textPrefab, contentContainer);
            textObjects.Add(textObj);

            var tmpText = textObj.GetComponent<TMP_Text>();
            if (tmpText != null)
            {
                tmpText.text = text;
            }
            else
            {
                Debug.LogError("InkStoryUIController: Text prefab does not have TMP_Text component!");
            }
        }

        /// <summary>
        /// Instantiates and configures choice buttons
        /// </summary>
        private void DisplayChoices()
        {
            if (choiceButtonPrefab == null || contentContainer == null)
            {
                Debug.LogError("InkStoryUIController: Choice button prefab or content container not assigned!");
                return;
            }

            // Create a container for choices
            var choicesContainer = new GameObject("ChoicesContainer");
            var containerRect = choicesContainer.AddComponent<RectTransform>();
            // Align container to the left side
            containerRect.pivot = new Vector2(0.0f, 0.5f);
            // worldPositionStays is false so the new RectTransform takes on the layout parent's
            // space instead of keeping world coordinates.
            choicesContainer.transform.SetParent(contentContainer, false);

            // Add layout components
            var verticalLayoutGroup = choicesContainer.AddComponent<VerticalLayoutGroup>();
            verticalLayoutGroup.spacing = textSpacing;
            verticalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
            verticalLayoutGroup.childForceExpandWidth = false;
            verticalLayoutGroup.childForceExpandHeight = false;
            verticalLayoutGroup.childControlWidth = true;
            verticalLayoutGroup.childControlHeight = true;

            var contentFitter = choicesContainer.AddComponent<ContentSizeFitter>();
            contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            textObjects.Add(choicesContainer);

            // Create buttons for each choice
            for (int i = 0; i < story.currentChoices.Count; i++)
            {
                var choice = story.currentChoices[i];
                var buttonObj = Instantiate(choiceButtonPrefab, choicesContainer.transform);
                choiceButtons.Add(buttonObj);

                var button = buttonObj.GetComponent<Button>();

                // Set button text
                var tmpText = buttonObj.GetComponentInChildren<TMP_Text>();
                if (tmpText != null)
                {
                    tmpText.text = choice.text.Trim();
                }

                // Copies the loop index so each lambda keeps its own value rather than sharing the
                // last one.
                int choiceIndex = i;
                // Assumes the prefab has a Button; without one this throws.
                button.onClick.AddListener(() => OnClickChoice(choiceIndex));
            }
            
            OnChoicesAvailable?.Invoke();
        }

        /// <summary>
        /// Handles choice button click events
        /// </summary>
        private void OnClickChoice(int choiceIndex)
        {
            // Buttons are destroyed before the choice is made so a second click cannot select
            // twice.
            ClearChoices();
            story.ChooseChoiceIndex(choiceIndex);
            RefreshView(true);
        }

        /// <summary>
        /// Clears all choice buttons
        /// </summary>
        private void ClearChoices()
        {
            foreach (var btn in choiceButtons)
            {
                if (btn != null) Destroy(btn);
            }
            choiceButtons.Clear();
        }

        /// <summary>
        /// Displays the continue button when waiting for player to continue
        /// </summary>
        private void DisplayContinueButton()
        {
            if (continueButtonPrefab == null || contentContainer == null) return;

            var continueObj = Instantiate(continueButtonPrefab, contentContainer);
            // Kept in choiceButtons so the next RefreshView removes it along with any choices.
            choiceButtons.Add(continueObj);

            var button = continueObj.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(() => RefreshView());
            }
        }

        /// <summary>
        /// Closes the Ink panel
        /// </summary>
        public void ClosePanel()
        {
            if (panel != null)
            {
                panel.SetActive(false);
            }

        }

        /// <summary>
        /// Scrolls the scroll rect to the bottom to show latest content
        /// </summary>
        private void ScrollToBottom()
        {
            if (scrollRect == null) return;

            // Forces layout to rebuild now so the content height includes this frame's elements
            // before scrolling.
            Canvas.ForceUpdateCanvases();
            // (0, 0) is the bottom-left of the scroll range, where the newest line appears.
            scrollRect.normalizedPosition = Vector2.zero;
            // Force an immediate sync using the known final content height (no extra frame delay)
            if (backgroundScrollImage != null) backgroundScrollImage.RecalculateTargetScrollPosition();
        }



        /// <summary>
        /// Gets a variable from the Ink story runtime state
        /// </summary>
        public T GetVariable<T>(string varName)
        {
            if (story == null)
                return default(T);

            object value = story.variablesState[varName];
            if (value == null)
                return default(T);

            // Convert.ChangeType needs the Ink value to be IConvertible into T; if it cannot
            // convert, this throws.
            return (T)System.Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Sets a variable in the Ink story runtime state
        /// </summary>
        public void SetVariable(string varName, object value)
        {
            if (story == null)
                return;

            story.variablesState[varName] = value;
        }

        /// <summary>
        /// Convenience wrapper to open the panel and jump to the given knot.
        /// </summary>
        public void OpenWithThread(string threadName)
        {
            if (story == null)
                return;

            // Ensure the Ink panel is visible before displaying any content
            OpenPanel();

            // Clears before jumping so the lines of the previous thread do not mix with the new
            // one.
            ClearContent();
            // The second argument resets the call stack, so no earlier tunnel or thread is
            // resumed.
            story.ChoosePathString(threadName, true);
            RefreshView();
            OnPanelOpened?.Invoke();

            // This can raise OnChoicesAvailable a second time, after DisplayChoices has already
            // raised it.
            if (story.currentChoices.Count > 0)
                OnChoicesAvailable?.Invoke();
            Debug.Log($"Opening thread {threadName}");
        }

        /// <summary>
        /// Activates the Ink panel if it was hidden
        /// </summary>
        private void OpenPanel()
        {
            if (panel != null)
            {
                panel.SetActive(true);
            }
        }

        public string GetCurrentEpoch()
        {
            // Returns null when the Ink variable is missing.
            return GetVariable<string>("current_epoch");
        }
    }
}

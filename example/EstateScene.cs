/*
 * Assembles in code the objects that the editor would otherwise hold. Each component is added to a
 * GameObject under one root, and its fields, private serialized ones included, are filled in
 * before the root is switched on. Build returns the handle that Program keeps, and the public
 * fields give direct access to the pieces it prints or drives. Wait moves time forward in fixed
 * frames of FrameLength seconds.
 */
using System;
using System.IO;
using System.Reflection;
using InkUI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace EstateInheritor.Example
{
    /// <summary>
    /// The scene that the editor would hold, built from the real classes with its assets: the ink
    /// panel, three buildings, the epoch object and its UI, the GameManager, a resource view and
    /// the music volume helper.
    /// </summary>
    public class EstateScene
    {
        /// <summary>
        /// Every frame sets Time.deltaTime to this, so one second of waiting is 50 frames.
        /// </summary>
        public const float FrameLength = 0.02f;

        public GameObject root;
        public InkStoryUIController ink;
        public BuildingNode[] buildings;
        public ChangeEpochObject epochObject;
        public EpochUI epochUI;
        public GameManager gameManager;
        public GameConfig config;
        public ResourceView gold;
        public AudioMixerHelper music;
        public RawImage background;

        /// <summary>
        /// Builds the scene under an inactive root, so every field is set before Awake, then
        /// activates it.
        /// </summary>
        public static EstateScene Build()
        {
            var scene = new EstateScene { root = new GameObject("Scene") };
            scene.root.SetActive(false);
            var top = scene.root.transform;

            var prefabs = Add("Prefabs", top, 0);
            // The holder stays inactive, so the templates under it never get Awake, Start or
            // Update. Program's print skips them, so prefab buttons never get a number.
            prefabs.SetActive(false);
            // A height gives the line a RectTransform of 400 by 60, so each copy made from it has
            // a size for layout.
            var textPrefab = Add("Line", prefabs.transform, 60);
            textPrefab.AddComponent<TMP_Text>();

            scene.ink = Add("InkUI", top).AddComponent<InkStoryUIController>();
            var ink = scene.ink;
            ink.panel = Add("Panel", ink.transform);
            var scrollView = Add("ScrollView", ink.panel.transform, 200);
            ink.scrollRect = scrollView.AddComponent<ScrollRect>();
            scene.background = Add("Background", scrollView.transform).AddComponent<RawImage>();
            // These casts to RectTransform hold only because a height was passed to Add; without
            // one the object keeps a plain Transform and the cast throws.
            ink.scrollRect.viewport = (RectTransform)Add("Viewport", scrollView.transform, 200).transform;
            ink.contentContainer = (RectTransform)Add("Content", ink.scrollRect.viewport, 0).transform;
            ink.contentContainer.gameObject.AddComponent<VerticalLayoutGroup>();
            ink.scrollRect.content = ink.contentContainer;
            ink.backgroundScrollImage = scrollView.AddComponent<ScrollingBackground>();
            // The names must match the private fields of ScrollingBackground; see
            // SetSerializedField for what a wrong name does.
            SetSerializedField(ink.backgroundScrollImage, "backgroundRawImage", scene.background);
            SetSerializedField(ink.backgroundScrollImage, "backgroundTexture", new Texture2D(64, 64));
            ink.characterIconImage = Add("CharacterIcon", ink.panel.transform).AddComponent<Image>();
            AddButton("Close", "Закрыть", ink.panel.transform).onClick.AddListener(ink.ClosePanel);
            ink.textPrefab = textPrefab;
            ink.choiceButtonPrefab = AddButton("Choice", "", prefabs.transform).gameObject;
            ink.continueButtonPrefab = AddButton("Continue", "Далее", prefabs.transform).gameObject;
            // The story is read from Story/estate.json beside the program's binaries; a missing
            // file throws out of Build before any input is read.
            ink.inkJSONAsset = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Story", "estate.json")));
            // Each character gets an icon sprite named after it, and that name is what Program
            // prints for the character icon image.
            ink.characterConfigs = new[]
            {
                Character("ml", "Мельник", new Color(0.6f, 0.4f, 0.2f)),
                Character("pr", "Священник", new Color(0.5f, 0.2f, 0.6f)),
                Character("h", "Наследник", new Color(0.2f, 0.4f, 0.8f)),
            };

            scene.buildings = new[]
            {
                Building("Mill", "mill", top),
                Building("Chapel", "chapel", top),
                Building("Barn", "", top),
            };
            var epochObject = Add("EpochStone", top);
            scene.epochObject = epochObject.AddComponent<ChangeEpochObject>();
            scene.epochObject.renderer = epochObject.AddComponent<SpriteRenderer>();

            scene.epochUI = Add("EpochUI", top).AddComponent<EpochUI>();
            var epochUI = scene.epochUI;
            epochUI.upperTextbox = Add("UpperText", epochUI.transform).AddComponent<TMP_Text>();
            epochUI.bottomTextbox = Add("Year", epochUI.transform).AddComponent<TMP_Text>();
            epochUI.confirmationPanel = Add("Confirmation", epochUI.transform);
            // Yes and No sit under the confirmation panel, so hiding the panel also takes them out
            // of Program's numbered buttons.
            epochUI.yesButton = AddButton("Yes", "Да", epochUI.confirmationPanel.transform);
            epochUI.noButton = AddButton("No", "Нет", epochUI.confirmationPanel.transform);
            epochUI.epochSkipButton = AddButton("Skip", "Следующая эпоха", epochUI.transform);

            scene.config = ScriptableObject.CreateInstance<GameConfig>();
            // GameManager starts on the first entry, so the array must not be empty. Each skip
            // counts from one startYear to the next over the later entry's transitionDuration: for
            // example 1200 to 1700 in 1.5 s, about 75 frames.
            scene.config.epochConfigs = new[]
            {
                Epoch("Средневековье", 1200, 2f),
                Epoch("Новое время", 1700, 1.5f),
                Epoch("Современность", 1950, 2f),
            };
            scene.gameManager = Add("GameManager", top).AddComponent<GameManager>();
            scene.gameManager.gameConfig = scene.config;
            scene.gameManager.epochUI = epochUI;
            scene.gameManager.inkUI = ink;

            scene.gold = Add("Gold", top).AddComponent<ResourceView>();
            scene.gold.resourceType = ResourceType.Money;
            scene.gold.valueText = Add("GoldText", scene.gold.transform).AddComponent<TMP_Text>();
            scene.gold.valueText.text = "0";
            var icon = Add("GoldIcon", scene.gold.transform, 32);
            icon.AddComponent<Image>().sprite = new Sprite { name = "gold" };
            scene.gold.iconTransform = (RectTransform)icon.transform;

            scene.music = Add("Music", top).AddComponent<AudioMixerHelper>();
            scene.music.mixer = new AudioMixer();

            // Waking goes depth-first through the tree, running Awake and then OnEnable for each
            // behaviour in turn; Start waits for the first frame run by Wait.
            scene.root.SetActive(true);
            return scene;
        }

        /// <summary>
        /// Runs frames for that long, and at least one.
        /// </summary>
        public void Wait(float seconds)
        {
            // Frames are rounded up: Wait(0.05) runs 3 frames, and Wait(0) or any negative time
            // still runs one.
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameLength));
            for (int i = 0; i < frames; i++)
                StandIn.RunFrame(FrameLength);
        }

        /// <summary>
        /// A height of 0 or more adds a RectTransform 400 wide, which takes the Transform's place;
        /// the default -1 leaves a plain Transform.
        /// </summary>
        private static GameObject Add(string name, Transform parent, float height = -1)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            if (height >= 0)
                go.AddComponent<RectTransform>().sizeDelta = new Vector2(400, height);
            return go;
        }

        private static Button AddButton(string name, string label, Transform parent)
        {
            var button = Add(name, parent, 40).AddComponent<Button>();
            Add("Label", button.transform).AddComponent<TMP_Text>().text = label;
            return button;
        }

        private static BuildingNode Building(string name, string thread, Transform parent)
        {
            var go = Add(name, parent);
            var building = go.AddComponent<BuildingNode>();
            building.inkThreadName = thread;
            building.buildingRenderer = go.AddComponent<SpriteRenderer>();
            return building;
        }

        private static CharacterConfig Character(string id, string characterName, Color color)
        {
            var character = ScriptableObject.CreateInstance<CharacterConfig>();
            character.characterId = id;
            character.characterName = characterName;
            character.textColor = color;
            character.characterIcon = new Sprite { name = characterName };
            return character;
        }

        private static GameConfig.EpochConfig Epoch(string epochName, int startYear, float transitionDuration)
        {
            // Each epoch gets its own font named after the epoch, so the font name Program prints
            // shows which epoch's font a text carries.
            var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = epochName;
            return new GameConfig.EpochConfig { epochName = epochName, startYear = startYear, epochFont = font, transitionDuration = transitionDuration };
        }

        /// <summary>
        /// Sets a private [SerializeField] field, as Unity's loader does.
        /// </summary>
        private static void SetSerializedField(object target, string field, object value)
        {
            // A private field declared on a base class is not found. A wrong name makes GetField
            // return null, and SetValue then throws NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}

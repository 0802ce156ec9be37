/*
 * Tests the estate example end to end by acting on its scene as the player and the engine would,
 * then reading back panel text, icon and colour state, fonts, mixer values and the background
 * offset. Each test instance builds a fresh scene and waits one zero-length step so start-up runs
 * first; Dispose clears it through a static call. Because that clearing is static, the assembly
 * attribute turns off parallel runs. Button helpers walk the hierarchy in one fixed order, so a
 * label's index in ButtonLabels picks the matching button from VisibleButtons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EstateInheritor.Example;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EstateInheritor.Tests
{
    /// <summary>
    /// Drives the example's scene as the player and the engine do: SendMessage for the mouse,
    /// onClick for buttons, frames for time.
    /// </summary>
    public class EstateTests : IDisposable
    {
        /// <summary>
        /// The miller's first line as the panel should render it, with the speaker name bolded and
        /// both the name and the speech wrapped in the same colour tag.
        /// </summary>
        private const string MillGreeting = "<b><color=#996633>Мельник</color></b>: <color=#996633>Добро пожаловать на мельницу, наследник.</color>";

        /// <summary>
        /// xUnit makes a new class instance for each test, so every test starts from its own
        /// freshly built scene.
        /// </summary>
        private readonly EstateScene scene = EstateScene.Build();

        public EstateTests()
        {
            scene.Wait(0);
        }

        public void Dispose()
        {
            StandIn.ClearScene();
        }

        /// <summary>
        /// The zero-length wait lets whatever the message started settle before the test asserts on
        /// it.
        /// </summary>
        private void Send(Component target, string message, object value = null)
        {
            target.gameObject.SendMessage(message, value);
            scene.Wait(0);
        }

        /// <summary>
        /// Depth-first and pre-order: each child comes before its own descendants, and the parent
        /// itself is left out.
        /// </summary>
        private static IEnumerable<Transform> Descendants(Transform parent)
        {
            return parent.Cast<Transform>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }

        /// <summary>
        /// Inactive branches are skipped, so a hidden panel's buttons can be neither listed nor
        /// pressed.
        /// </summary>
        private List<Button> VisibleButtons()
        {
            return Descendants(scene.root.transform).Where(t => t.gameObject.activeInHierarchy)
                .Select(t => t.GetComponent<Button>()).Where(button => button != null).ToList();
        }

        /// <summary>
        /// The label comes from the first TMP_Text under each button, in the same order as
        /// VisibleButtons.
        /// </summary>
        private List<string> ButtonLabels() => VisibleButtons().Select(button => button.gameObject.GetComponentInChildren<TMP_Text>().text).ToList();

        private void Press(string label)
        {
            // A missing label makes IndexOf return -1, so the indexer throws and the test fails
            // there. With duplicate labels, the first one is pressed.
            VisibleButtons()[ButtonLabels().IndexOf(label)].onClick.Invoke();
            scene.Wait(0);
        }

        private List<string> Lines()
        {
            // Only direct children of the content container that carry a TMP_Text count as lines,
            // taken in sibling order.
            return scene.ink.contentContainer.Cast<Transform>().Select(t => t.GetComponent<TMP_Text>())
                .Where(text => text != null).Select(text => text.text).ToList();
        }

        private float BackgroundOffset => scene.background.material.mainTextureOffset.y;

        [Fact]
        public void ClickingABuildingOpensThePanelAtItsThread()
        {
            Send(scene.buildings[2], "OnMouseDown");
            // The third building opens no dialogue panel.
            Assert.False(scene.ink.panel.activeSelf);

            // Opening two threads in a row leaves only the last one's text: the mill greeting
            // replaces the earlier thread instead of following it.
            Send(scene.buildings[1], "OnMouseDown");
            Send(scene.buildings[0], "OnMouseDown");

            Assert.True(scene.ink.panel.activeSelf);
            Assert.Equal(new[] { MillGreeting }, Lines());
            Assert.True(scene.ink.characterIconImage.enabled);
            Assert.Equal("Мельник", scene.ink.characterIconImage.sprite.name);
        }

        [Fact]
        public void ContinueShowsTheNextLineAndAChoiceShowsItsEchoAndReply()
        {
            Send(scene.buildings[0], "OnMouseDown");
            Press("Далее");
            // After the greeting, the second line shows up together with its choices, which take
            // the place of the continue button.
            Assert.Equal(2, Lines().Count);
            Assert.Contains("Как идут дела?", ButtonLabels());
            Assert.DoesNotContain("Далее", ButtonLabels());

            Press("Как идут дела?");
            var lines = Lines();
            // Picking a choice adds two lines: the choice text echoed unstyled, then the reply.
            Assert.Equal(4, lines.Count);
            Assert.Equal("Как идут дела?", lines[2]);
            Assert.Contains("Муки хватит на всю зиму.", lines[3]);
            Assert.DoesNotContain("Как идут дела?", ButtonLabels());
            Assert.Contains("Далее", ButtonLabels());
        }

        [Fact]
        public void TheCloseButtonHidesThePanel()
        {
            Send(scene.buildings[0], "OnMouseDown");
            Press("Закрыть");
            Assert.False(scene.ink.panel.activeSelf);
        }

        [Fact]
        public void StoryVariablesAreReadBack()
        {
            Assert.Equal("Средневековье", scene.ink.GetCurrentEpoch());
            scene.ink.SetVariable("current_epoch", "Будущее");
            Assert.Equal("Будущее", scene.ink.GetVariable<string>("current_epoch"));
            Assert.Equal("Будущее", scene.ink.GetCurrentEpoch());
        }

        [Fact]
        public void ALineOfNoCharacterStaysUnstyledAndHidesTheIcon()
        {
            Send(scene.buildings[1], "OnMouseDown");
            Assert.True(scene.ink.characterIconImage.enabled);
            Press("Далее");
            // This line has no speaker, so it stays unstyled and the icon is turned off.
            Assert.Equal("Колокол звонит над полями.", Lines().Last());
            Assert.False(scene.ink.characterIconImage.enabled);

            // The last line holds only a tag, so the story ends on a blank line.
            Press("Далее");
            // The count stays at two and continue is gone, so the last step added no text line of
            // its own.
            Assert.Equal(2, Lines().Count);
            Assert.DoesNotContain("Далее", ButtonLabels());
        }

        [Fact]
        public void HoverHighlightsAndRestores()
        {
            var mill = scene.buildings[0];
            Send(mill, "OnMouseEnter");
            // 0.2 seconds is long enough for the hover tween to reach its end value.
            scene.Wait(0.2f);
            Assert.Equal(mill.highlightColor, mill.buildingRenderer.color);
            Send(mill, "OnMouseExit");
            scene.Wait(0.2f);
            Assert.Equal(Color.white, mill.buildingRenderer.color);

            var stone = scene.epochObject;
            Send(stone, "OnMouseEnter");
            scene.Wait(0.2f);
            Assert.Equal(1.1f, stone.transform.localScale.x, 4);
            Assert.Equal(stone.highlightColor, stone.renderer.color);
            Send(stone, "OnMouseExit");
            scene.Wait(0.2f);
            Assert.Equal(Vector3.one, stone.transform.localScale);
            Assert.Equal(Color.white, stone.renderer.color);
        }

        [Fact]
        public void MusicVolumeMapsToDecibelsAndBack()
        {
            // Both checks fit a linear map, volume = (dB + 50) / 55. The starting 50/55 matches 0
            // dB, and 0.5 gives 0.5 × 55 − 50 = −22.5 dB.
            Assert.Equal(50f / 55f, scene.music.GetMusicVolume(), 4);
            Send(scene.music, "SetMusicVolume", 0.5f);
            Assert.True(scene.music.mixer.GetFloat("MusicVolume", out float decibels));
            Assert.Equal(-22.5f, decibels, 4);
            Assert.Equal(0.5f, scene.music.GetMusicVolume(), 4);

            // Without a mixer the getter falls back to full volume.
            scene.music.mixer = null;
            Assert.Equal(1f, scene.music.GetMusicVolume());
        }

        [Fact]
        public void ResourceViewCountsPunchesAndReportsOnlyTheLastTarget()
        {
            var heard = new List<(ResourceType, int)>();
            scene.gold.OnValueChanged += (type, value) => heard.Add((type, value));
            Send(scene.gold, "AnimateToValue", 40);
            scene.Wait(0.2f);
            // Part way through the count-up, the text shows a value strictly between the start and
            // 40, and the icon is still scaled by the punch.
            int midway = int.Parse(scene.gold.valueText.text);
            Assert.InRange(midway, 1, 39);
            Assert.NotEqual(Vector3.one, scene.gold.iconTransform.localScale);
            scene.Wait(0.4f);
            Assert.Equal("40", scene.gold.valueText.text);
            Assert.Equal(Vector3.one, scene.gold.iconTransform.localScale);

            scene.gold.AnimateToValue(100);
            scene.Wait(0.2f);
            midway = int.Parse(scene.gold.valueText.text);
            // Retargeting mid-run starts from the value on screen, which is above 70, so the count
            // runs down and stays between the two.
            scene.gold.AnimateToValue(70);
            scene.Wait(0.2f);
            Assert.InRange(int.Parse(scene.gold.valueText.text), 71, midway - 1);
            scene.Wait(0.4f);
            Assert.Equal("70", scene.gold.valueText.text);
            // Only finished targets are reported. The superseded 100 never fires OnValueChanged.
            Assert.Equal(new[] { (ResourceType.Money, 40), (ResourceType.Money, 70) }, heard);
        }

        [Fact]
        public void TheBackgroundFollowsTheContentHeight()
        {
            Send(scene.buildings[0], "OnMouseDown");
            Action reopenAndScrollAfterALaterLayout = () =>
            {
                Press("Закрыть");
                Send(scene.buildings[0], "OnMouseDown");
                // The content grows to 390 high after the panel reopens and is scrolled to the
                // bottom, so the background has to follow a layout change that came later.
                scene.ink.contentContainer.sizeDelta = new Vector2(400, 390);
                scene.ink.scrollRect.normalizedPosition = Vector2.zero;
            };
            foreach (var step in new Action[] { () => { }, () => Press("Далее"), reopenAndScrollAfterALaterLayout })
            {
                step();
                float before = BackgroundOffset;
                // The target is the fractional part of content height over viewport height, minus
                // one. For example, 110 over 200 gives 0.55 − 1 = −0.45.
                float target = scene.ink.contentContainer.rect.height / scene.ink.scrollRect.viewport.rect.height % 1f - 1f;
                scene.Wait(1f);
                // After a second the offset must be closer to the target than before and within
                // 0.1 of it, so it moves by animation, not at once.
                Assert.True(Math.Abs(BackgroundOffset - target) < Math.Abs(before - target));
                Assert.InRange(BackgroundOffset, target - 0.1f, target + 0.1f);
            }
        }

        [Fact]
        public void WithoutAnimationTheBackgroundTakesItsTargetAndLeavesASharedMaterial()
        {
            var shared = new Material(Shader.Find("UI/Default"));
            scene.background.material = shared;
            // With animation off, the offset is set straight to the target on the material the
            // image already uses.
            scene.ink.backgroundScrollImage.SetAnimationEnabled(false);
            Send(scene.buildings[0], "OnMouseDown");
            Assert.Equal(110f / 200f - 1f, shared.mainTextureOffset.y, 4);

            StandIn.ClearScene();
            // Clearing the scene must not destroy a material that the image did not create.
            Assert.False(shared == null);
        }

        [Fact]
        public async Task ANewerConfirmationCancelsTheFirst()
        {
            var first = scene.epochUI.ShowConfirmation("A");
            var second = scene.epochUI.ShowConfirmation("B");
            // Starting a second confirmation resolves the first to false within one step.
            scene.Wait(0);
            Assert.True(first.GetAwaiter().IsCompleted);
            Assert.False(await first);
            Assert.Equal("Перейти в следующую эпоху?", scene.epochUI.upperTextbox.text);
            Press("Да");
            Assert.True(second.GetAwaiter().IsCompleted);
            Assert.True(await second);
        }

        [Fact]
        public void YesMovesToTheNextEpoch()
        {
            Send(scene.epochObject, "OnMouseDown");
            Press("Да");
            scene.Wait(0.75f);
            // Three quarters of a second in, the year is still counting between the two epochs
            // while the upper text already names the new one.
            Assert.InRange(int.Parse(scene.epochUI.bottomTextbox.text), 1201, 1699);
            Assert.Equal("Новое время", scene.epochUI.upperTextbox.text);
            scene.Wait(1f);

            // The second entry in epochConfigs is the epoch that Да moves to.
            var epoch = scene.config.epochConfigs[1];
            Assert.Equal("1700", scene.epochUI.bottomTextbox.text);
            Assert.False(scene.epochUI.upperTextbox.gameObject.activeSelf);
            Assert.Same(epoch.epochFont, scene.epochUI.bottomTextbox.font);
            Assert.Same(epoch.epochFont, scene.epochUI.upperTextbox.font);
            Assert.Equal("Новое время", scene.ink.GetCurrentEpoch());
            Send(scene.buildings[0], "OnMouseDown");
            Press("Далее");
            // The mill's dialogue reads the epoch variable, so its next line changes.
            Assert.Contains("Теперь жернова крутит машина.", Lines().Last());
        }

        [Fact]
        public void NoChangesNothingAndTheLastEpochAsksNothing()
        {
            Send(scene.epochObject, "OnMouseDown");
            Assert.True(scene.epochUI.confirmationPanel.activeSelf);
            Press("Нет");
            scene.Wait(3f);
            // Нет leaves the year, the font and the story epoch as they were.
            Assert.Equal("1200", scene.epochUI.bottomTextbox.text);
            Assert.Same(scene.config.epochConfigs[0].epochFont, scene.epochUI.bottomTextbox.font);
            Assert.Equal("Средневековье", scene.ink.GetCurrentEpoch());

            // Two confirmed moves from the first epoch reach the last one, 1950. After that,
            // clicking the epoch object opens no confirmation.
            for (int i = 0; i < 2; i++)
            {
                Press("Следующая эпоха");
                Press("Да");
                scene.Wait(3f);
            }
            Assert.Equal("1950", scene.epochUI.bottomTextbox.text);
            Send(scene.epochObject, "OnMouseDown");
            Assert.False(scene.epochUI.confirmationPanel.activeSelf);
        }
    }
}

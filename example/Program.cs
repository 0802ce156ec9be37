/*
 * Drives the example from standard input. It builds the scene and runs one frame, then for each
 * non-blank line carries out the command, runs one more frame and prints the active scene. Buttons
 * are numbered afresh on every print in depth-first order, and press N refers to the numbering
 * printed just before. A failing command prints its message after '!' and the loop goes on until
 * end of input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EstateInheritor.Example
{
    /// <summary>
    /// Does the engine's part: builds the scene, then carries out each line of standard input
    /// (OBJECT MESSAGE [VALUE], press N, wait SECONDS), runs a frame and prints what the screen
    /// shows.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var scene = EstateScene.Build();
            // One frame before the first print lets each behaviour's Start run, so the first epoch
            // is already set up when the scene is shown.
            scene.Wait(0);
            var buttons = Print(scene.root.transform, new List<Button>());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Words after the third are ignored. The third reaches SendMessage as a string,
                // which is converted to the method's parameter type.
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                Console.WriteLine($"> {line}");
                try
                {
                    // press N takes the Nth button of the last print, counting from 1. Any other
                    // first word names an object found anywhere under the root, and the second
                    // word is sent to it as a message. A bad number, a missing word or an unknown
                    // name throws and is caught below.
                    if (words[0] == "press")
                        buttons[int.Parse(words[1]) - 1].onClick.Invoke();
                    else if (words[0] == "wait")
                        scene.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    else
                        (Find(scene.root.transform, words[0]) ?? throw new ArgumentException($"no object named {words[0]}"))
                            .SendMessage(words[1], words.Length > 2 ? words[2] : null);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"! {e.Message}");
                }
                // The extra frame lets frame callbacks and the Start of new behaviours run before
                // printing, even after a wait.
                scene.Wait(0);
                buttons = Print(scene.root.transform, new List<Button>());
            }
        }

        /// <summary>
        /// Depth-first, and the first match wins; the object passed in is never compared itself.
        /// </summary>
        private static GameObject Find(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                var found = child.gameObject.name == name ? child.gameObject : Find(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Prints each active object that shows something, and numbers the buttons.
        /// </summary>
        private static List<Button> Print(Transform transform, List<Button> buttons)
        {
            var go = transform.gameObject;
            if (!go.activeSelf)
                return buttons;
            var button = go.GetComponent<Button>();
            // A button prints only its label and hides what lies under it, so the label is not
            // printed twice; its number is its place in the list, counting from 1.
            if (button != null)
            {
                buttons.Add(button);
                Console.WriteLine($"  [{buttons.Count}] {go.GetComponentInChildren<TMP_Text>()?.text}");
                return buttons;
            }
            var shown = new List<string>();
            var text = go.GetComponent<TMP_Text>();
            if (!string.IsNullOrEmpty(text?.text))
                shown.Add($"\"{text.text}\"" + (text.font != null ? $" font {text.font.name}" : ""));
            var renderer = go.GetComponent<SpriteRenderer>();
            // Only the x component of the scale is shown.
            if (renderer != null)
                shown.Add($"colour #{ColorUtility.ToHtmlStringRGB(renderer.color)} scale {transform.localScale.x:0.00}");
            var image = go.GetComponent<Image>();
            if (image != null && image.enabled)
                shown.Add($"icon {image.sprite?.name} scale {transform.localScale.x:0.00}");
            var background = go.GetComponent<RawImage>();
            if (background != null)
                shown.Add($"background offset {background.material.mainTextureOffset.y:0.000}");
            var music = go.GetComponent<AudioMixerHelper>();
            if (music != null)
                shown.Add($"music volume {music.GetMusicVolume():0.00}");
            if (shown.Count > 0)
                Console.WriteLine($"  {go.name}: {string.Join(", ", shown)}");
            foreach (Transform child in transform)
                Print(child, buttons);
            return buttons;
        }
    }
}

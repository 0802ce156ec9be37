/*
 * Makes a sprite into a clickable node that opens the Ink story panel at a named thread. Hovering
 * tweens the sprite's color to highlightColor and back over 0.15 seconds. Clicking looks up the
 * story UI controller if none is held yet, then asks it to jump to inkThreadName.
 */
using InkUI;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace EstateInheritor
{
    public class BuildingNode : MonoBehaviour
    {
        public string inkThreadName;
        public SpriteRenderer buildingRenderer;
        public Color highlightColor = Color.yellow;

        private InkUI.InkStoryUIController inkUI;
        private Color normalColor;
        private Vector3 normalScale;
        private Tween highlightTween;

        private void Reset()
        {
            buildingRenderer = GetComponent<SpriteRenderer>();
            if (inkUI == null)
                inkUI = FindObjectOfType<InkUI.InkStoryUIController>();
        }

        private void Start()
        {
            if (buildingRenderer != null)
            {
                // Captured once at Start, so moving the mouse off always fades back to the color
                // the sprite had when the scene began, not to any color set later.
                normalColor = buildingRenderer.color;
                normalScale = transform.localScale;
            }
        }

        private void OnMouseEnter()
        {
            SetHighlight(true);
        }

        private void OnMouseExit()
        {
            SetHighlight(false);
        }

        private void OnMouseDown()
        {
            OnNodeClicked();
        }

        private void SetHighlight(bool on)
        {
            if (on)
            {
                buildingRenderer.DOColor(highlightColor, 0.15f);
            }
            else
            {
                buildingRenderer.DOColor(normalColor, 0.15f);
            }
        }

        private void OnNodeClicked()
        {
            // Attempt to resolve the UI controller if not assigned
            if (inkUI == null)
                inkUI = FindFirstObjectByType<InkUI.InkStoryUIController>();

            // An empty or unset inkThreadName makes clicks do nothing, and so does a scene with no
            // story UI controller.
            if (inkUI != null && !string.IsNullOrEmpty(inkThreadName))
            {
                // Open the panel and jump to the desired thread
                inkUI.OpenWithThread(inkThreadName);
            }
        }
    }
}

/*
 * Turns a sprite into a hover-highlighted button that starts an epoch transition when clicked.
 * Hovering grows it to 110% of its starting scale and tints it over 0.15 seconds, and leaving
 * reverses both. Clicking calls GameManager.Instance.TestEpochTransition.
 */
using UnityEngine;
using InkUI;
using DG.Tweening;

namespace EstateInheritor
{
    public class ChangeEpochObject : MonoBehaviour
    {
        public SpriteRenderer renderer;
        public Color highlightColor = Color.yellow;

        private Color normalColor;
        private Vector3 normalScale;
        private Tween highlightTween;

        private void Reset()
        {
            renderer = GetComponent<SpriteRenderer>();
        }

        private void Start()
        {
            if (renderer != null)
            {
                normalColor = renderer.color;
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
            // Killing the running scale tween first keeps an unfinished grow or shrink from
            // competing with the new one; the color tweens are not stored, so they are not killed
            // here.
            highlightTween?.Kill();

            if (on)
            {
                highlightTween = transform.DOScale(normalScale * 1.1f, 0.15f);
                renderer.DOColor(highlightColor, 0.15f);
            }
            else
            {
                highlightTween = transform.DOScale(normalScale, 0.15f);
                renderer.DOColor(normalColor, 0.15f);
            }
        }

        private void OnNodeClicked()
        {
            // Trigger epoch transition directly
            GameManager.Instance.TestEpochTransition();
        }
    }
}

/*
 * Shows one resource's count as text, tweening the number toward each new target and punching the
 * icon's scale when the target differs. Initialize resets the count to zero and hides the object,
 * and Show or Hide toggle it.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using System;

namespace EstateInheritor
{
    public class ResourceView : MonoBehaviour
    {
        public ResourceType resourceType;
        public TMP_Text valueText;
        public RectTransform iconTransform;

        /// <summary>
        /// The tween steps through this integer, and each update writes it to the text, so it holds
        /// the partly animated count.
        /// </summary>
        private int displayValue;
        private Tween valueTween;
        private Tween punchTween;

        public event Action<ResourceType, int> OnValueChanged;

        public void Initialize()
        {
            displayValue = 0;
            UpdateDisplay(displayValue);
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void AnimateToValue(int newValue)
        {
            // Kill existing tweens; the punch completes first, so the icon is back at its scale
            if (valueTween != null)
                valueTween.Kill();
            if (punchTween != null)
                punchTween.Kill(true);

            // Read after the kill, so mid-animation this is the partly tweened number, not the
            // previous target, and the killed tween never raises OnValueChanged.
            int oldValue = displayValue;

            // Animate the number
            valueTween = DOTween.To(() => displayValue, x => displayValue = x, newValue, 0.5f)
                .OnUpdate(() => UpdateDisplay(displayValue))
                .OnComplete(() => OnValueChanged?.Invoke(resourceType, newValue));

            // Punch scale if value changed
            if (oldValue != newValue && iconTransform != null)
            {
                punchTween = iconTransform.DOPunchScale(Vector3.one * 0.2f, 0.3f, 1, 0.5f);
            }
        }

        private void UpdateDisplay(int value)
        {
            if (valueText != null)
            {
                valueText.text = value.ToString();
            }
        }
    }
}

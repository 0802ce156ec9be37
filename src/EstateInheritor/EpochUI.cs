using TMPro;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine.UI;

namespace EstateInheritor
{
    public class EpochUI : MonoBehaviour
    {
        public TMP_Text upperTextbox;
        public TMP_Text bottomTextbox;
        public Button epochSkipButton;
        public Button yesButton;
        public Button noButton;
        public GameObject confirmationPanel;

        private CancellationTokenSource cts;
        private bool confirmationResult;

        private void Awake()
        {
            if (confirmationPanel != null)
                confirmationPanel.SetActive(false);
            ClearUpperText();
            // Listeners are added here and removed in OnDestroy so they are not left on the
            // buttons after this object is gone.
            yesButton?.onClick.AddListener(OnYesClicked);
            noButton?.onClick.AddListener(OnNoClicked);
        }

        private void OnDestroy()
        {
            yesButton?.onClick.RemoveListener(OnYesClicked);
            noButton?.onClick.RemoveListener(OnNoClicked);
            cts?.Dispose();
        }

        private void OnYesClicked()
        {
            // The result is set before the panel hides, because the wait in ShowConfirmation ends
            // as soon as the panel goes inactive.
            confirmationResult = true;
            HideConfirmation();
        }

        private void OnNoClicked()
        {
            confirmationResult = false;
            HideConfirmation();
        }

        /// <summary>
        /// Shows text in the upper text box.
        /// </summary>
        public void ShowUpperText(string text)
        {
            if (upperTextbox == null)
                return;
            upperTextbox.gameObject.SetActive(true);
            upperTextbox.text = text;
        }

        /// <summary>
        /// Hides the upper text box.
        /// </summary>
        public void HideUpperText()
        {
            if (upperTextbox == null)
                return;
            upperTextbox.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears the upper text and leaves it visible (but empty).
        /// </summary>
        public void ClearUpperText()
        {
            if (upperTextbox == null)
                return;
            upperTextbox.text = string.Empty;
        }

        /// <summary>
        /// Shows the confirmation panel and waits for user response.
        /// </summary>
        /// <returns>True if user confirmed, false if cancelled</returns>
        public async UniTask<bool> ShowConfirmation(string epochName, CancellationToken cancellationToken = default)
        {
            if (confirmationPanel == null)
                return false;

            // Cancel any previous confirmation
            cts?.Cancel();
            cts?.Dispose();
            // Linked so cancelling either the caller's token or a later confirmation ends this
            // wait.
            cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // Reset so that hiding the panel any other way counts as "no".
            confirmationResult = false;
            confirmationPanel.SetActive(true);

            if (upperTextbox != null)
            {
                upperTextbox.text = "Перейти в следующую эпоху?";
                upperTextbox.gameObject.SetActive(true);
            }
            
            try
            {
                // Wait for user to click yes or no
                await UniTask.WaitUntil(() => !confirmationPanel.activeSelf, cancellationToken: cts.Token);
                ClearUpperText();
                return confirmationResult;
            }
            catch (System.OperationCanceledException)
            {
                // A newer confirmation keeps the panel and its prompt; a cancelled caller ends both.
                if (cancellationToken.IsCancellationRequested)
                {
                    HideConfirmation();
                    ClearUpperText();
                }
                return false;
            }
        }

        /// <summary>
        /// Hides the confirmation panel.
        /// </summary>
        public void HideConfirmation()
        {
            if (confirmationPanel == null)
                return;
            confirmationPanel.SetActive(false);
        }

        /// <summary>
        /// Updates the bottom text box with the current year.
        /// </summary>
        public void UpdateYearDisplay(int year)
        {
            if (bottomTextbox == null)
                return;
            bottomTextbox.text = year.ToString();
        }

        /// <summary>
        /// Changes font of both textboxes  
        /// </summary>
        public void ChangeFont(TMP_FontAsset font)
        {
            if (font == null) return;
            if (upperTextbox != null)
                upperTextbox.font = font;
            if (bottomTextbox != null)
                bottomTextbox.font = font;
        }

        
    }
}

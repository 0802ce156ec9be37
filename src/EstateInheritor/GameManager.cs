using DG.Tweening;
using InkUI;
using UnityEngine;

namespace EstateInheritor
{
    /// <summary>
    /// Holds the current epoch and moves the estate to the next one once the player confirms.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; private set; }

        public GameConfig gameConfig;
        public EpochUI epochUI;
        public InkStoryUIController inkUI;

        private int currentEpochIndex;
        private Tween yearTween;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// The first epoch of the config is current at the start.
        /// </summary>
        private void Start()
        {
            var first = gameConfig.epochConfigs[0];
            SetEpoch(first);
            epochUI.UpdateYearDisplay(first.startYear);
            epochUI.epochSkipButton?.onClick.AddListener(TestEpochTransition);
        }

        /// <summary>
        /// Asks the player, and on yes moves to the next epoch, counting the year up over its
        /// transitionDuration. At the last epoch nothing happens.
        /// </summary>
        public async void TestEpochTransition()
        {
            if (currentEpochIndex >= gameConfig.epochConfigs.Length - 1)
                return;
            var previous = gameConfig.epochConfigs[currentEpochIndex];
            var next = gameConfig.epochConfigs[currentEpochIndex + 1];
            if (!await epochUI.ShowConfirmation(next.epochName))
                return;

            currentEpochIndex++;
            SetEpoch(next);
            epochUI.ShowUpperText(next.epochName);
            yearTween?.Kill();
            int year = previous.startYear;
            yearTween = DOTween.To(() => year, x => year = x, next.startYear, next.transitionDuration)
                .OnUpdate(() => epochUI.UpdateYearDisplay(year))
                .OnComplete(epochUI.HideUpperText);
        }

        private void SetEpoch(GameConfig.EpochConfig epoch)
        {
            epochUI.ChangeFont(epoch.epochFont);
            inkUI.SetVariable("current_epoch", epoch.epochName);
        }
    }
}

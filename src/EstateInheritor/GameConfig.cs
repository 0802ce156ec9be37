/*
 * Asset holding per-epoch settings: each EpochConfig gives an epoch's name, start year,
 * time-of-day hour, font and transition duration, which defaults to 2.
 */
using UnityEngine;
using TMPro;

namespace EstateInheritor
{
    [CreateAssetMenu(fileName = "GameConfig", menuName = "Config/GameConfig")]
    public class GameConfig : ScriptableObject
    {
        public EpochConfig[] epochConfigs;

        [System.Serializable]
        public class EpochConfig
        {
            public string epochName;
            public int startYear;
            public float timeOfDayHour;
            public TMP_FontAsset epochFont;
            public float transitionDuration = 2.0f;
        }
    }
}

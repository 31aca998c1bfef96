/*
 * Shows the level pack's total earned stars against one world's unlock threshold, and hides the
 * next-world label once that world is unlocked.
 */
using TMPro;
using UnityEngine;

public class StarCounter : MonoBehaviour
    {
        public TextMeshProUGUI NextWorldText;
        public TextMeshProUGUI StarValue;
        public TextMeshProUGUI StarTarget;

        public void UpdateFromWorld(WorldDetail worldUnlockable)
        {
            if (worldUnlockable.IsUnlocked())
            {
                // The label is only ever hidden here, never shown again.
                NextWorldText.gameObject.SetActive(false);
            }

            StarValue.text = GenericSingleton<GameManager>.Instance.LevelPack.GetPackStarsUnlocked().ToString();
            StarTarget.text = worldUnlockable.UnlockStarsThreshold.ToString();
        }
    }

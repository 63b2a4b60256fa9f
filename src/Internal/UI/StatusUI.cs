/*
 * Drives a health slider from the Health cell in the character's first persistent data row and
 * shows the death panel once isDead is set.
 */
using Regret.Core.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
    public class StatusUI : MonoBehaviour
    {
        public CharacterData data;
        public Slider healthBar;
        public GameObject deathInfo;

        private void Start()
        {
            // Health at start becomes the slider maximum; the unboxing cast throws unless the cell
            // holds a float.
            healthBar.value = healthBar.maxValue = (float)data.persistentData.Rows[0]["Health"];
        }

        private void Update()
        {
            healthBar.value = (float)data.persistentData.Rows[0]["Health"];
            if (data.isDead)
            {
                deathInfo.SetActive(true);
            }
        }
    }
}

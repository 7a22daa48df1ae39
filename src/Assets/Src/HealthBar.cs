/*
 * Drives a UI health bar from the IDamagable found on a linked GameObject: every frame the fill
 * amount follows the current-to-max health ratio, and all child images are shown or hidden
 * together. Hiding happens at full health when hideOnFullHealth is set, or once
 * hideHealthBarAfterSeconds have passed since the ratio last changed. Awake must find the
 * component before Update runs, and a missing IDamagable counts as full health.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Src
{
    public class HealthBar : MonoBehaviour
    {
        public GameObject damagableGameObject;
        public Image healthImageFill;

        [Tooltip("Hide the health bar after not taking damage for x seconds. 0 or less disables the feature")]
        public float hideHealthBarAfterSeconds = 0f;
        public bool hideOnFullHealth = true;


        private IDamagable damagable;
        private Image[] images;
        /// <summary>
        /// Stamped on any change of the fill ratio, heals included; starting at 0 makes the hide
        /// timer count from game start until the first change.
        /// </summary>
        private float timeLastDamageTaken = 0;

        void Awake()
        {
            // Includes an Image on this object and the fill image, so ToggleImages switches the
            // whole bar at once.
            images = GetComponentsInChildren<Image>();
            damagable = damagableGameObject.GetComponent<IDamagable>();
        }

        // Update is called once per frame
        void Update()
        {
            if (damagable != null)
            {
                var value = damagable.GetCurrentHealth() / damagable.GetMaxHealth();

                // Any change in the ratio, heal or damage, restarts the hide timer, also while the
                // bar is hidden.
                if (!Mathf.Approximately(value, healthImageFill.fillAmount))
                {
                    healthImageFill.fillAmount = value;
                    timeLastDamageTaken = Time.time;
                }
            }

            if (ShouldHideHealthBar())
            {
                ToggleImages(false);
            }
            else
            {
                ToggleImages(true);

                if (damagable == null)
                {
                    // Only reached with no IDamagable when hideOnFullHealth is off, because
                    // FullHealth reports a missing IDamagable as full.
                    healthImageFill.fillAmount = 0;
                }
            }
        }

        private void ToggleImages(bool enabled)
        {
            foreach (var image in images)
            {
                image.enabled = enabled;
            }
        }

        private bool ShouldHideHealthBar()
        {
            if (hideOnFullHealth && FullHealth())
            {
                return true;
            }

            // With hideHealthBarAfterSeconds = 3 and the last change at Time.time 10, the bar
            // hides once Time.time passes 13; values at or below 0.001 switch the timer off.
            if (hideHealthBarAfterSeconds > 0.001f && Time.time > hideHealthBarAfterSeconds + timeLastDamageTaken)
            {
                return true;
            }

            return false;
        }

        private bool FullHealth()
        {
            if (damagable == null)
                return true;

            return Mathf.Approximately(damagable.GetCurrentHealth(), damagable.GetMaxHealth());
        }
    }
}

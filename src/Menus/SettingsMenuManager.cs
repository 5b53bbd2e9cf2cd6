/*
 * Settings screen controller that mirrors GameManager.control.settings into UI widgets and writes
 * changes back. Start copies each stored setting into its widget. The public handlers take a label
 * string, update the matching setting either by flipping it or from the widget, refresh any label
 * text, and always end with GameManager.control.ChangeSettings(). Array indices are fixed
 * positions that must match the order assigned in the inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Menus
{
    public class SettingsMenuManager : MonoBehaviour
    {
        /// <summary>
        /// These are text labels, not Toggle components: each shows a bool setting as TRUE or
        /// FALSE, at indices 0 to 8 in the order Start fills them.
        /// </summary>
        public TextMeshProUGUI[] toggles;
        public Slider[] sliders;
        public TMP_InputField[] inputs;
        public TMP_Dropdown[] dropdowns;

        private void Start()
        {
            // Bools
            toggles[0].text = GameManager.control.settings.vignette.ToString().ToUpper();
            toggles[1].text = GameManager.control.settings.bloom.ToString().ToUpper();
            toggles[2].text = GameManager.control.settings.disableClickToAim.ToString().ToUpper();
            toggles[3].text = GameManager.control.settings.colorGrading.ToString().ToUpper();
            toggles[4].text = GameManager.control.settings.showAmmoAsClips.ToString().ToUpper();
            toggles[5].text = GameManager.control.settings.showScreenBlood.ToString().ToUpper();
            toggles[6].text = GameManager.control.settings.dynamicDifficulty.ToString().ToUpper();
            toggles[7].text = GameManager.control.settings.debugCommands.ToString().ToUpper();
            toggles[8].text = GameManager.control.settings.permanenceDeletion.ToString().ToUpper();

            // Sliders
            sliders[0].value = GameManager.control.settings.ambientBrightness;
            // Assigning Slider.value or TMP_Dropdown.value raises the widget's change event when
            // the value differs, so handlers bound to these widgets can run during Start and write
            // the stored values straight back.
            sliders[1].value = GameManager.control.settings.masterVolume;
            sliders[2].value = GameManager.control.settings.musicVolume;

            // Inputs
            inputs[0].text = GameManager.control.settings.pixelLightCount.ToString().ToUpper();

            // Dropdowns
            dropdowns[0].value = GameManager.control.settings.healthBar;
            // Dropdown values are option indices, so healthBar and difficulty store positions in
            // the option lists; reordering the options changes what a stored number means.
            dropdowns[1].value = GameManager.control.settings.difficulty;
        }

        /// <summary>
        /// Labels must match exactly, including case, for example "Bloom". bool.ToString gives
        /// "True", which is shown as "TRUE". An unknown label flips nothing but still calls
        /// ChangeSettings.
        /// </summary>
        public void ToggleValue(string value)
        {
            if(value == "Vignette")
            {
                GameManager.control.settings.vignette = !GameManager.control.settings.vignette;
                toggles[0].text = GameManager.control.settings.vignette.ToString().ToUpper();
            }
            else if (value == "Bloom")
            {
                GameManager.control.settings.bloom = !GameManager.control.settings.bloom;
                toggles[1].text = GameManager.control.settings.bloom.ToString().ToUpper();
            }
            else if (value == "Disable Click To Aim")
            {
                GameManager.control.settings.disableClickToAim = !GameManager.control.settings.disableClickToAim;
                toggles[2].text = GameManager.control.settings.disableClickToAim.ToString().ToUpper();
            }
            else if (value == "Color Grading")
            {
                GameManager.control.settings.colorGrading = !GameManager.control.settings.colorGrading;
                toggles[3].text = GameManager.control.settings.colorGrading.ToString().ToUpper();
            }
            else if (value == "Show Ammo As Clips")
            {
                GameManager.control.settings.showAmmoAsClips = !GameManager.control.settings.showAmmoAsClips;
                toggles[4].text = GameManager.control.settings.showAmmoAsClips.ToString().ToUpper();
            }
            else if (value == "Show Screen Blood")
            {
                GameManager.control.settings.showScreenBlood = !GameManager.control.settings.showScreenBlood;
                toggles[5].text = GameManager.control.settings.showScreenBlood.ToString().ToUpper();
            }
            else if (value == "Dynamic Difficulty")
            {
                GameManager.control.settings.dynamicDifficulty = !GameManager.control.settings.dynamicDifficulty;
                toggles[6].text = GameManager.control.settings.dynamicDifficulty.ToString().ToUpper();
            }
            else if (value == "Debug Commands")
            {
                GameManager.control.settings.debugCommands = !GameManager.control.settings.debugCommands;
                toggles[7].text = GameManager.control.settings.debugCommands.ToString().ToUpper();
            }
            else if (value == "Permanence Deletion")
            {
                GameManager.control.settings.permanenceDeletion = !GameManager.control.settings.permanenceDeletion;
                toggles[8].text = GameManager.control.settings.permanenceDeletion.ToString().ToUpper();
            }
            GameManager.control.ChangeSettings();
        }

        /// <summary>
        /// The value comes from the widget, not from an argument, so the string only selects which
        /// slider index and setting pair is used.
        /// </summary>
        public void SlideValue(string value)
        {
            if(value == "Brightness")
            {
                GameManager.control.settings.ambientBrightness = sliders[0].value;
                Debug.Log(sliders[0].value);
            }
            else if (value == "Master Volume")
            {
                GameManager.control.settings.masterVolume = sliders[1].value;
                Debug.Log(sliders[1].value);
            }
            else if (value == "Music Volume")
            {
                GameManager.control.settings.musicVolume = sliders[2].value;
                Debug.Log(sliders[2].value);
            }
            GameManager.control.ChangeSettings();
        }

        public void InputValue(string value)
        {
            if (value == "Pixel Light Count")
            {
                // Empty or non-numeric text such as "" or "4a" leaves the setting as it is.
                if (int.TryParse(inputs[0].text, out int count))
                    GameManager.control.settings.pixelLightCount = count;
            }
            GameManager.control.ChangeSettings();
        }

        /// <summary>
        /// Same pattern: dropdowns[0] pairs with "Health" and dropdowns[1] with "Difficulty"; any
        /// other label only triggers ChangeSettings.
        /// </summary>
        public void DropdownValue(string value)
        {
            if (value == "Health")
            {
                GameManager.control.settings.healthBar = dropdowns[0].value;
            }
            else if (value == "Difficulty")
            {
                GameManager.control.settings.difficulty = dropdowns[1].value;
            }
            GameManager.control.ChangeSettings();
        }
    }
}

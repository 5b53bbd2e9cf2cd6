/*
 * Holds the main menu's Animator; GameManager sets its "Skip" bool from the skipMenuAnim setting.
 */
using UnityEngine;

namespace Menus
{
    public class MainMenuManager : MonoBehaviour
    {
        public Animator mainMenuAnim;
    }
}

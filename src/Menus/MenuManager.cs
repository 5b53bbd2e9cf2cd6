/*
 * Shows one menu of the GUI at a time and registers itself as GameManager.menuManager.
 * ChangeMenu(id) activates menus[id] and deactivates the others; -1 hides them all.
 */
using UnityEngine;

namespace Menus
{
    public class MenuManager : MonoBehaviour
    {
        public GameObject[] menus;

        private void Awake()
        {
            GameManager.menuManager = this;
        }

        public void ChangeMenu(int id)
        {
            for (int i = 0; i < menus.Length; i++)
            {
                menus[i].SetActive(i == id);
            }
        }
    }
}

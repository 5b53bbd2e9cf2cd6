/*
 * Restores a saved level when a game load is in progress and endless mode is off. Start registers
 * the loader with GameManager and runs LoadScene as a coroutine. LoadScene walks the save data
 * lists in a fixed order: objects, doors, dialogs, enemies, entities, then items. Scene-placed
 * objects are found by their child index under this transform, while spawned ones are instantiated
 * from the prefab list entry at their id. Each restored object receives its saved entry through
 * Load, and the loading flag is cleared two end-of-frame waits later.
 */
using UnityEngine;

public class EnvironmentLoader : MonoBehaviour
{
    void Start()
    {
        // Registration happens before the loading check, so GameManager can reach this loader even
        // when nothing is restored.
        GameManager.environmentLoader = this;
        Debug.Log(GameManager.control.loading + " on " + gameObject.name);
        if (GameManager.control.loading && !GameManager.control.endlessMode)
            StartCoroutine(LoadScene());
    }

    public System.Collections.IEnumerator LoadScene()
    {
        // Objects take one of two paths. Instantiated entries are spawned from objectPrefabs by
        // id. The others already exist in the scene and are located by child index, so saved
        // indices only match while the children under this object keep their order.
        for (int i = 0; i < GameManager.control.saveData.objectData.Count; i++)
        {
            ObjectData objectData = GameManager.control.saveData.objectData[i];
            if (objectData.instantiated)
            {
                // Spawned objects get no parent here, unlike enemies and entities below.
                ObjectPos objectPos = Instantiate(GameManager.control.objectPrefabs[objectData.id]).GetComponent<ObjectPos>();
                objectPos.Load(objectData);
            }
            else
            {
                Transform objectTransform = transform.GetChild(objectData.index);
                objectTransform.GetComponent<ObjectPos>().Load(objectData);
            }
        }
        Debug.Log("Loaded Objects");

        for (int i = 0; i < GameManager.control.saveData.doorData.Count; i++)
        {
            ObjectData door = GameManager.control.saveData.doorData[i];
            // Doors and dialogs are never spawned; each entry only addresses an existing child by
            // index.
            Transform doorTransform = transform.GetChild(door.index);
            doorTransform.GetComponent<Door>().Load(door);
        }
        Debug.Log("Loaded Doors");

        for (int i = 0; i < GameManager.control.saveData.dialogData.Count; i++)
        {
            ObjectData dialog = GameManager.control.saveData.dialogData[i];
            Transform dialogTransform = transform.GetChild(dialog.index);
            Debug.Log(dialogTransform.name);
            dialogTransform.GetComponent<DialogGenerator>().Load(dialog);
        }
        Debug.Log("Loaded Dialogs");

        for (int i = 0; i < GameManager.control.saveData.enemyData.Count; i++)
        {
            ObjectData enemy = GameManager.control.saveData.enemyData[i];
            // New enemies and entities are appended as children of this transform. Every index
            // lookup above has already run by this point.
            Enemy e = Instantiate(GameManager.control.enemyPrefabs[enemy.id], transform).GetComponent<Enemy>();
            e.Load(enemy);
        }
        Debug.Log("Loaded Enemies");

        for (int i = 0; i < GameManager.control.saveData.entityData.Count; i++)
        {
            ObjectData entity = GameManager.control.saveData.entityData[i];
            Entity ent = Instantiate(GameManager.control.entityPrefabs[entity.id], transform).GetComponent<Entity>();
            ent.Load(entity);
        }
        Debug.Log("Loaded Entities");

        for (int i = 0; i < GameManager.control.saveData.itemData.Count; i++)
        {
            ItemData itemData = GameManager.control.saveData.itemData[i];
            Item item = null;
            // The type selects the prefab list: 0 pickups, 1 items, 2 guns, 3 melee. For example,
            // type 2 with id 4 spawns gunPrefabs[4].
            switch (itemData.type)
            {
                case 0:
                    item = Instantiate(GameManager.control.pickupPrefabs[itemData.id]).GetComponent<Item>();
                    break;
                case 1:
                    item = Instantiate(GameManager.control.itemPrefabs[itemData.id]).GetComponent<Item>();
                    break;
                case 2:
                    item = Instantiate(GameManager.control.gunPrefabs[itemData.id]).GetComponent<Item>();
                    break;
                case 3:
                    item = Instantiate(GameManager.control.meleePrefabs[itemData.id]).GetComponent<Item>();
                    break;
            }
            item.Load(itemData);
        }
        Debug.Log("Loaded Items");

        // All restoring above happens before the first yield. The flag stays true until the end of
        // the frame after that, and is then cleared.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        GameManager.control.loading = false;
    }
}

/*
 * Pickup object whose kind, name and flags are added to the saved state of ObjectPos.
 */
using System.Collections.Generic;
using UnityEngine;

public class Item : ObjectPos
{
    public ItemType type;

    public enum ItemType {Pickup, Item, Gun, Melee}

    public List<Sprite> sprites;

    [Multiline]public string itemName;

    public int sound;
    public bool disabled;

    public ItemData itemData = new ItemData();

    public bool destroyOnPickup = true;

    /// <summary>
    /// Shows the first sprite, then runs the base registration, which may destroy a spawned item
    /// during a load.
    /// </summary>
    public void Start()
    {
        GetComponent<SpriteRenderer>().sprite = sprites[0];

        base.Start();
    }

    /// <summary>
    /// Expects an ItemData; the stored int is cast back to ItemType before base.Load applies the
    /// transform and sets loaded.
    /// </summary>
    public override void Load(ObjectData dataToLoad)
    {
        ItemData itemData = (ItemData)dataToLoad;

        type = (ItemType)itemData.type;

        destroyOnPickup = itemData.destroyOnPickup;
        itemName = itemData.itemName;

        disabled = itemData.disabled;

        loaded = true;

        base.Load(dataToLoad);
    }

    public override ObjectData Save(ObjectData dataToUse)
    {
        // base.Save fills the transform, name and flags of a new ItemData; the item fields are
        // added on top, with the enum stored as its int.
        ItemData dataToCheck = (ItemData)base.Save(new ItemData());

        dataToCheck.id = id;

        dataToCheck.type = (int)type;

        dataToCheck.itemName = itemName;

        dataToCheck.disabled = disabled;
        dataToCheck.destroyOnPickup = destroyOnPickup;

        return dataToCheck;
    }
}

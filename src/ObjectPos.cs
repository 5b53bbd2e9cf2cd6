/*
 * Base for objects whose state goes into the save. Start registers each one in
 * GameManager.control.objects, which Save walks, calling Save with a data object to fill; Load
 * applies saved data and sets loaded. While a save is loading, an object spawned at runtime that
 * has not had Load applied destroys itself instead of registering.
 */
using UnityEngine;

public class ObjectPos : MonoBehaviour
{
    public bool loaded;

    public bool instantiated;
    public int id;
    public int index;

    public void Start()
    {
        // Load must run before Start for a spawned object to survive a restore.
        if (!loaded && GameManager.control.loading && instantiated)
        {
            Destroy(gameObject);
            return;
        }

        GameManager.control.objects.Add(this);
    }

    public virtual void Load(ObjectData dataToLoad)
    {
        transform.position = new Vector3(dataToLoad.posX, dataToLoad.posY, dataToLoad.posZ);
        transform.rotation = Quaternion.Euler(dataToLoad.rotX, dataToLoad.rotY, dataToLoad.rotZ);

        id = dataToLoad.id;
        // index takes the current sibling position, not the saved one.
        index = transform.GetSiblingIndex();

        loaded = true;
    }

    public virtual ObjectData Save(ObjectData dataToUse)
    {
        dataToUse.id = id;
        dataToUse.index = transform.GetSiblingIndex();

        dataToUse.posX = transform.position.x;
        dataToUse.posY = transform.position.y;
        dataToUse.posZ = transform.position.z;

        // Rotation is stored as Euler degrees, which Quaternion.Euler in Load turns back.
        dataToUse.rotX = transform.rotation.eulerAngles.x;
        dataToUse.rotY = transform.rotation.eulerAngles.y;
        dataToUse.rotZ = transform.rotation.eulerAngles.z;

        dataToUse.instantiated = instantiated;

        dataToUse.name = transform.name;

        return dataToUse;
    }
}

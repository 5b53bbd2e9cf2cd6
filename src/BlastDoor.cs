/// <summary>
/// Saves like a Door, then flags the resulting DoorData as a blast door.
/// </summary>
public class BlastDoor : Door {

    public override ObjectData Save(ObjectData dataToUse) {
        DoorData doorData = (DoorData)base.Save(dataToUse);
        doorData.isBlastDoor = true;
        return doorData;
    }

}

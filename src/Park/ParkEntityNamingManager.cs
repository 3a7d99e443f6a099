/*
 * Hands out a running number per kind of park entity so that entities of the same kind get
 * distinct names. A lazily created singleton keeps one counter per identification name, holding
 * the next number to give out. InitializeFromDatabase seeds every known name at 1.
 * InitializeFromCurrentParkEntities then raises each counter past the highest number already used
 * in the current park, so it must run after the database seeding: it skips names absent from the
 * map. SetParkEntityInstanceNumber draws from the counter only for entities that have no number
 * yet.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParkEntityNamingManager
{
    /// <summary>
    /// Sentinel for "no number yet". GetParkEntityInstanceNextNumber also returns it for names that
    /// were never seeded.
    /// </summary>
    public static int PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED = -1;
    private static ParkEntityNamingManager instance;
    private Dictionary<string, int> parkEntityNumberMap;

    private ParkEntityNamingManager()
    {
        parkEntityNumberMap = new Dictionary<string, int>();
    }

    public static ParkEntityNamingManager Instance
    {
        get
        {
            // Created on first access, with no locking.
            if(instance == null)
            {
                instance = new ParkEntityNamingManager();
            }
            return instance;
        }
    }

    public void InitializeFromDatabase(List<BaseCardData> namedItemsDatabase)
    {
        // Starts over on each call. A name that appears twice in the list is simply set to 1
        // again.
        if(parkEntityNumberMap.Count > 0)
        {
            parkEntityNumberMap.Clear();
        }

        int parkEntitiesListCount = namedItemsDatabase.Count;
        for (int i = 0; i < parkEntitiesListCount; ++i)
        {
            parkEntityNumberMap[namedItemsDatabase[i].identificationName] = 1;
        }
    }

    public void InitializeFromCurrentParkEntities()
    {
        List<ParkEntity> currentParkEntitiesList = ParkManager.currentPark.GetParkEntitiesAsList();
        int parkEntitiesListCount = currentParkEntitiesList.Count;
        for (int i = 0; i < parkEntitiesListCount; ++i)
        {
            ParkEntity parkEntity = currentParkEntitiesList[i];

            if (parkEntity.parkEntityData.cardType == Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Prop)
            {
                continue;
            }

            int currentNumber = 0;
            // Only names seeded from the database are tracked; entities of any other kind are
            // ignored.
            if (!parkEntityNumberMap.TryGetValue(parkEntity.parkEntityData.identificationName, out currentNumber))
            {
                continue;
            }

            int parkEntityNumber = parkEntity.instanceNumber;
            // Keeps the counter one above the largest number seen. For example, a counter of 1 and
            // entities numbered 2 and 4 end with the counter at 5, whatever their order.
            if(parkEntityNumber >= currentNumber)
            {
                parkEntityNumberMap[parkEntity.parkEntityData.identificationName] = parkEntityNumber + 1;
            }
        }
    }

	/*
     * Set the instance number and the name of the ParkEntity.
     */
	public void SetParkEntityInstanceNumber(ParkEntity parkEntity)
    {
        // An entity that already has a number keeps it and is not renamed.
        if(parkEntity.instanceNumber != PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
        {
            return;
        }

        // Props never draw a number but still get SetParkEntityName below.
        if (parkEntity.parkEntityData.cardType != Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Prop)
        {
            int nextNumber = GetParkEntityInstanceNextNumber(parkEntity.parkEntityData.identificationName);
            // An unseeded name yields -1, so the entity stays unassigned.
            if (nextNumber > PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
            {
                parkEntity.instanceNumber = nextNumber;
            }
        }

        parkEntity.SetParkEntityName();
    }

    public int GetParkEntityInstanceNextNumber(string parkEntityIdentificationName)
    {
        int currentNumber = 0;
        if (!parkEntityNumberMap.TryGetValue(parkEntityIdentificationName, out currentNumber))
        {
            return PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
        }

        // Hands out the current value and stores the next one. A counter at 3 returns 3 and leaves
        // 4.
        parkEntityNumberMap[parkEntityIdentificationName] = currentNumber + 1;

        return currentNumber;
    }
}

/*
 * Holds the gameplay state of one placed coaster: its excitement, intensity and nausea ratings,
 * its storage and maximum capacity, its special inserts, the optional station and train modifier
 * cards, the train in use and the colours picked for its parts. Each rating is a cached total
 * built from three sources: bonuses from inserts and modifier cards, layout points scored from the
 * measured track by ComputeLayoutDependantStats, and the coaster's base data values. The bonus
 * fields and layout points are written first, and the SetTotal* helpers then rebuild the totals,
 * so a change to inserts or modifiers shows in the public getters only after the matching
 * recompute has run. Loading a save takes another path: LoadDatafromSaveData writes the totals
 * straight from the save, and the Load*Modifier methods restore the cards and the station visuals.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Data;
using UnityEngine;
using System;
using Evrivik.RCTM.UI;
using DG.Tweening;
using Evrivik.RCTM.Database;
using Evrivik.Common.Modifier;
using Evrivik.RCTM.Views;
using Dreamteck.Splines;

/// <summary>
/// Every rating exposed here is a cached int that the getters never compute, so after changing
/// inputs a caller must run UpdateBonusStats, ComputeLayoutDependantStats,
/// ResetLayoutDependantStats or SetTotalStats.
/// </summary>
public class CoasterBrick : Brick
{
    /// <summary>
    /// Holds the last layout passed to ComputeLayoutDependantStats. ResetLayoutDependantStats
    /// replaces it with a newly constructed value, and GetCoasterLength reads its length.
    /// </summary>
    public Train.TrackLayoutParameters TrackLayoutParameters;

    /// <summary>
    /// See <code>SetTotal*</code> methods.
    /// </summary>
    protected LayoutDependantStats layoutDependantStats;

    /// <summary>
    /// Cached station visuals, filled on the first read of StationVisuals.
    /// </summary>
    private CoasterStationVisuals stationVisuals;
    private CoasterStationVisuals StationVisuals
    {
        get
        {
            // The lookup is lazy and searches under entity.visualComponentsParent, so the entity's
            // visuals must exist before the first station change, and before ApplyColors when a
            // station colour is set. InitializeValues runs only once, when the visuals are found,
            // with this coaster's type.
            if (stationVisuals == null)
            {
                stationVisuals = entity.visualComponentsParent.GetComponentInChildren<CoasterStationVisuals>();
                stationVisuals.InitializeValues(baseCoasterData.coasterType);
            }

            return stationVisuals;
        }
    }

    public ParkEntity entity;
    public BaseCoasterData baseCoasterData;
    public GameObject coasterStationGameObject;

    /// <summary>
    /// Inserts placed on this track, in placing order. Their per-level bonuses feed the insert
    /// bonus totals in UpdateBonusStats, and their inversion values feed
    /// ComputeLayoutDependantStats.
    /// </summary>
    private List<CoasterSpecialInsertData> specialInserts = new List<CoasterSpecialInsertData>();
    /// <summary>
    /// The current train. SetCoasterTrain destroys the old one before it is replaced.
    /// </summary>
    private Train trainObject;

    /// <summary>
    /// Holds at most one train card and one station card at a time. Null means the coaster uses its
    /// base train or its basic station.
    /// </summary>
    private CoasterTrainModifierData coasterTrainModifierData = null;
    private CoasterStationModifierData coasterStationModifierData = null;

    /// <summary>
    /// Bonus parts of each stat. Excitement, intensity and nausea bonuses come only from inserts,
    /// storage only from the station card, and capacity only from the train card.
    /// </summary>
    private int excitementTotalBonus = 0;
    private int intensityTotalBonus = 0;
    private int nauseaTotalBonus = 0;
    private int storageTotalBonus = 0;
    private int maxCapacityTotalBonus = 0;

    /// <summary>
    /// Cached totals returned by the getters. Only the SetTotal* helpers, CopyForPresim and
    /// LoadDatafromSaveData write them.
    /// </summary>
    private int totalExcitement = 0;
    private int totalIntensity = 0;
    private int totalNausea = 0;
    private int totalStorage = 0;
    private int totalMaxCapacity = 0;

    /// <summary>
    /// Colours picked for each part. Null keeps the part's current colour, because ApplyColors
    /// skips parts without a value, and LoadDatafromSaveData sets null where the saved alpha is
    /// zero.
    /// </summary>
    public Color? TrackSpineColor = null;
    public Color? TrackRailColor = null;
    public Color? SupportColor = null;

    public Color? StationColor = null;

    /// <summary>
    /// Layout points are still all zero here, so the excitement, intensity and nausea totals start
    /// at 0, since no base value is added to a sum that isn't positive. Storage and capacity start
    /// at their base data values.
    /// </summary>
    public CoasterBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCoasterData baseCoasterData) : base(construction)
    {
        this.entity = entity;
        this.baseCoasterData = baseCoasterData;
        SetTotalStats();
    }

    /// <summary>
    /// Shares the source brick's entity, its base data and the same specialInserts list object, so
    /// an insert added or removed through either brick shows in both. Totals, modifier cards,
    /// colours and the train are not copied; they keep their defaults until CopyForPresim or a
    /// recompute runs.
    /// </summary>
    public CoasterBrick(CoasterBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        baseCoasterData = brick.baseCoasterData;
        specialInserts = brick.specialInserts;
    }

    /// <summary>
    /// Base excitement is added only when bonus plus layout points is positive. For example, bonus
    /// 3 and layout 2 give 5, and a base of 10 makes 15. Bonus 0 and layout -2 stay at -2, with no
    /// base added, so an unfinished circuit with no insert bonus rates 0.
    /// </summary>
    private void SetTotalExcitement()
    {
        totalExcitement = excitementTotalBonus + layoutDependantStats.excitement;

        if (totalExcitement > 0)
            totalExcitement += baseCoasterData.Excitement;
    }

    /// <summary>
    /// Follows the same rule as excitement: the base intensity is added only when bonus plus layout
    /// points is positive.
    /// </summary>
    private void SetTotalIntensity()
    {
        totalIntensity = intensityTotalBonus + layoutDependantStats.intensity;

        if (totalIntensity > 0)
            totalIntensity += baseCoasterData.Intensity;
    }

    /// <summary>
    /// Follows the same rule again for nausea.
    /// </summary>
    private void SetTotalNausea()
    {
        totalNausea = nauseaTotalBonus + layoutDependantStats.nausea;

        if (totalNausea > 0)
            totalNausea += baseCoasterData.Nausea;
    }

    /// <summary>
    /// Unlike the three ratings, storage and capacity ignore the layout and always include their
    /// base value.
    /// </summary>
    private void SetTotalStorage()
    {
        totalStorage = storageTotalBonus + baseCoasterData.Storage;
    }

    private void SetTotalCapacity()
    {
        totalMaxCapacity = maxCapacityTotalBonus + baseCoasterData.MaxCapacity;
    }

    /// <summary>
    /// Copies only the five cached totals. This brick's bonuses, layout points, inserts and
    /// modifier cards stay as they were, so a later recompute on this brick overwrites the copied
    /// values.
    /// </summary>
    public void CopyForPresim(CoasterBrick coasterBrick)
    {
        this.totalExcitement = coasterBrick.totalExcitement;
        this.totalIntensity = coasterBrick.totalIntensity;
        this.totalNausea = coasterBrick.totalNausea;
        this.totalStorage = coasterBrick.totalStorage;
        this.totalMaxCapacity = coasterBrick.totalMaxCapacity;
    }

    public int Excitement => totalExcitement;
    public int Intensity => totalIntensity;
    public int Nausea => totalNausea;
    /// <summary>
    /// Length values come straight from base data; bonuses and layout do not change them.
    /// </summary>
    public int LengthBonus => baseCoasterData.LengthBonus;
    public int MaxLength => baseCoasterData.MaxLength;
    public int Storage => totalStorage;

    public int MaxCapacity => totalMaxCapacity;
    public int Durability => baseCoasterData.Durability;

    // Total bonus from inserts
    public int ExcitementSpecialInsertBonus => excitementTotalBonus;
    public int IntensitySpecialInsertBonus => intensityTotalBonus;
    public int NauseaSpecialInsertBonus => nauseaTotalBonus;

    // Bonus from track layout
    public int ExcitementLayoutBonus => layoutDependantStats.excitement;
    public int IntensityLayoutBonus => layoutDependantStats.intensity;
    public int NauseaLayoutBonus => layoutDependantStats.nausea;

    /// <summary>
    /// Restores the totals as saved instead of rebuilding them, so the bonus fields and layout
    /// points keep whatever they held, and a later UpdateBonusStats or ComputeLayoutDependantStats
    /// replaces the loaded ratings. A saved storage or capacity of 0 or less falls back to the base
    /// value; for example, storage 0 with a base of 20 loads as 20.
    /// </summary>
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
        CoasterSaveData saveData = new CoasterSaveData(peSaveData);
        saveData.Load();

        totalExcitement = saveData.excitement;
        totalIntensity = saveData.intensity;
        totalNausea = saveData.nausea;

        if (saveData.maxCapacity > 0)
            totalMaxCapacity = saveData.maxCapacity;
        else
            totalMaxCapacity = baseCoasterData.MaxCapacity;

        if (saveData.storage > 0)
            totalStorage = saveData.storage;
        else
            totalStorage = baseCoasterData.Storage;

        TrackSpineColor = SavedColor(saveData.trackSpineColor);
        TrackRailColor = SavedColor(saveData.trackRailColor);
        SupportColor = SavedColor(saveData.supportColor);
        StationColor = SavedColor(saveData.stationColor);
    }

    /// <summary>
    /// A part's colour as the coaster's save holds it: none (clear) where no colour was picked for it.
    /// </summary>
    private static Color? SavedColor(Color saved)
    {
        // Alpha 0 marks a colour that was never picked, so a fully transparent colour cannot be
        // kept as a choice.
        return saved.a > 0f ? saved : (Color?)null;
    }

    /// <summary>
    /// Gives the coaster's parts the colours picked for them, through its ParkEntityComponent's colour setter: the
    /// track's spine, rail and supports are the three colour zones of the track's material (the supports share it, see
    /// TrackMeshCombiner), the station the main zone of its own.
    /// </summary>
    public void ApplyColors()
    {
        // The track is the GameObject found with the SplineComputer. The spine, rail and support
        // colours all go to that object on different zones, while the station colour goes to the
        // station visuals' object, which triggers the lazy lookup above.
        ParkEntityComponent component = entity.gameObject.GetComponent<ParkEntityComponent>();
        GameObject track = entity.gameObject.GetComponentInChildren<SplineComputer>().gameObject;
        if (TrackSpineColor.HasValue) component.SetCustomColorToPart(track, EntityColorParts.Main, TrackSpineColor.Value);
        if (TrackRailColor.HasValue) component.SetCustomColorToPart(track, EntityColorParts.Secondary, TrackRailColor.Value);
        if (SupportColor.HasValue) component.SetCustomColorToPart(track, EntityColorParts.Detail, SupportColor.Value);
        if (StationColor.HasValue) component.SetCustomColorToPart(StationVisuals.gameObject, EntityColorParts.Main, StationColor.Value);
    }

    /// <summary>
    /// Passing null destroys the current train and leaves the coaster with none.
    /// </summary>
    public void SetCoasterTrain(Train coasterTrain)
    {
        if (trainObject != null)
            trainObject.Destroy();

        trainObject = coasterTrain;
    }

    /// <summary>
    /// Does nothing when no train is set. Called with no argument, it pauses the train.
    /// </summary>
    public void SetTrainPaused(bool isPaused = true)
    {
        if (trainObject != null)
            trainObject.SetPaused(isPaused);
    }

    public CoasterStationData GetCoasterStationData()
    {
        return baseCoasterData.GetCoasterStationData();
    }

    /// <summary>
    /// Counts the number of special inserts with the same id.
    /// E.g. if you place the insert with id 'A' first, this function will return 0.<br />
    /// If you place the insert with id 'A' again, the function will return 1.
    /// </summary>
    /// <param name="specialInsertData">Insert to count.</param>
    /// <returns>Number of inserts with the same id as <paramref name="specialInsertData"/>.</returns>
    public int GetSpecialInsertPlacingNumber(CoasterSpecialInsertData specialInsertData)
    {
        int counter = 0;

        for (int i = 0; i < specialInserts.Count; i++)
        {
            // Matches on names, not references, so separate data objects that share a name are
            // counted together.
            if (specialInserts[i].identificationName == specialInsertData.identificationName)
                counter++;
        }

        return counter;
    }

    /// <summary>
    /// No check necessary, method used will automatically add the special insert to the List.
    /// </summary>
    public void AddSpecialInsert(CoasterSpecialInsertData specialInsertData)
    {
        // Adding an insert leaves the totals unchanged: its bonus counts only after
        // UpdateBonusStats, and its inversions only after the next ComputeLayoutDependantStats.
        specialInserts.Add(specialInsertData);
    }

    /// <summary>
    /// Removes the first entry equal to the given object, so the same object placed twice needs one
    /// call for each placement. As with adding, the totals change only after UpdateBonusStats.
    /// </summary>
    public void RemoveSpecialInsert(CoasterSpecialInsertData specialInsertData)
    {
        if (specialInserts.Contains(specialInsertData))
            specialInserts.Remove(specialInsertData);
    }

    /// <summary>
    /// Removes only the first insert whose name compares equal and then stops, so each call takes
    /// away one placement of a repeated insert. A name that isn't in the list leaves the list
    /// unchanged.
    /// </summary>
    public void RemoveSpecialInsert(string specialInsertId)
    {
        for (int i = 0; i < specialInserts.Count; i++)
        {
            if (string.Compare(specialInserts[i].identificationName, specialInsertId) == 0)
            {
                specialInserts.Remove(specialInserts[i]);
                break;
            }
        }
    }

    public CoasterStationModifierData GetCoasterStationModifierData()
    {
        return coasterStationModifierData;
    }

    public CoasterTrainModifierData GetCoasterTrainModifierData()
    {
        return coasterTrainModifierData;
    }

    /// <summary>
    /// Rebuilds all five totals from the current bonus fields, layout points and base data, without
    /// counting the inserts or cards again.
    /// </summary>
    public void SetTotalStats()
    {
        SetTotalExcitement();
        SetTotalIntensity();
        SetTotalNausea();
        SetTotalStorage();
        SetTotalCapacity();
    }

    /// <summary>
    /// Recounts every bonus from zero, which makes this the call that brings added or removed
    /// inserts into the totals. Each insert gives its excitement, intensity and nausea at its
    /// current level. Layout points are reused as last computed, not scored again.
    /// </summary>
    public void UpdateBonusStats()
    {
        excitementTotalBonus = 0;
        intensityTotalBonus = 0;
        nauseaTotalBonus = 0;
        storageTotalBonus = 0;
        maxCapacityTotalBonus = 0;

        for (int i = 0; i < specialInserts.Count; i++)
        {
            int level = specialInserts[i].GetLevel();

            int excitement = 0;
            int intensity = 0;
            int nausea = 0;

            specialInserts[i].Excitement(level, out excitement);
            specialInserts[i].Intensity(level, out intensity);
            specialInserts[i].Nausea(level, out nausea);

            excitementTotalBonus += excitement;
            intensityTotalBonus += intensity;
            nauseaTotalBonus += nausea;
        }

        if (coasterStationModifierData != null)
        {
            int storage;
            // The station card's storage bonus, read at the card's current level, counts only when
            // the card reports a value. The train card's capacity bonus below follows the same
            // rule.
            var hasValue = coasterStationModifierData.GetBonusStorage(coasterStationModifierData.GetCard().Level, out storage);

            if (hasValue)
                storageTotalBonus += storage;
        }

        if (coasterTrainModifierData != null)
        {
            int capacity;
            var hasValue = coasterTrainModifierData.GetBonusMaxCapacity(coasterTrainModifierData.GetCard().Level, out capacity);

            if (hasValue)
                maxCapacityTotalBonus += capacity;
        }

        SetTotalExcitement();
        SetTotalIntensity();
        SetTotalNausea();
        SetTotalStorage();
        SetTotalCapacity();
    }

    /// <summary>
    /// Play vfx to reinforce the visual when track closed/open.
    /// </summary>
    public void PlayCloseTrackVFX()
    {
        // Skipped when the entity has no GameObject.
        if (entity.gameObject != null)
        {
            ParkEntityComponent parkEntity = entity.gameObject.GetComponent<ParkEntityComponent>();

            parkEntity.PlayTrackCloseVFX();
        }
    }

    public bool HasStationModifier()
    {
        return coasterStationModifierData != null;
    }

    public bool HasTrainModifier()
    {
        return coasterTrainModifierData != null;
    }

    /// <summary>
    /// Returns whether the station changed. Base station data or null means going back to the basic
    /// station, which is refused when no card is set. The same card object as the current one is
    /// also refused, and any other type returns false with no change. The callback is passed only
    /// to the station visuals; it isn't called here.
    /// </summary>
    public bool ChangeStationModifier(object stationData, Action<ParkEntity> successCallback)
    {
        if (stationData is CoasterStationData || stationData == null)
        {
            if (coasterStationModifierData == null)
                return false;

            // Removal clears the field first, which AddStationModifier needs because it only adds
            // when no card is set.
            RemoveStationModifier();
            StationVisuals.ChangeToBasicStationVisuals(successCallback, entity);

            return true;
        }
        else if (stationData is CoasterStationModifierData)
        {
            CoasterStationModifierData stationModifier = (CoasterStationModifierData)stationData;

            if (coasterStationModifierData == stationModifier)
                return false;

            RemoveStationModifier();
            AddStationModifier(stationModifier, successCallback);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes back the storage bonus read at the card's current level and refreshes only the storage
    /// total.
    /// </summary>
    private void RemoveStationModifier()
    {
        if (coasterStationModifierData != null)
        {
            int result_storage;
            var hasValue = coasterStationModifierData.GetBonusStorage(coasterStationModifierData.GetCard().Level, out result_storage);
            if (hasValue)
            {
                storageTotalBonus -= result_storage;
                SetTotalStorage();
            }

            coasterStationModifierData = null;
        }
    }

    /// <summary>
    /// Does nothing when a card is already set. The parameter shadows the field, so "this." marks
    /// the field. After the storage bonus is added, it switches the station visuals to the card's
    /// name and sends one Place event for the card's missions.
    /// </summary>
    private void AddStationModifier(CoasterStationModifierData coasterStationModifierData, Action<ParkEntity> successCallback)
    {
        if (this.coasterStationModifierData == null)
        {
            this.coasterStationModifierData = coasterStationModifierData;

            int result_storage;
            var hasValue = this.coasterStationModifierData.GetBonusStorage(this.coasterStationModifierData.GetCard().Level, out result_storage);

            if (hasValue)
            {
                storageTotalBonus += result_storage;
                SetTotalStorage();
            }

            StationVisuals.ChangeStationVisuals(this.coasterStationModifierData.identificationName, successCallback, entity);
            coasterStationModifierData.DispatchMissionEvent(Evrivik.RCTM.GeneratedEnums.MissionActionEnum.Place, 1);
        }
    }

    /// <summary>
    /// Works like ChangeStationModifier for the train. Base train data or null removes the card, a
    /// different train card replaces it, and false means nothing changed. No visuals change here;
    /// GetTrainIDToUse decides which train is used.
    /// </summary>
    public bool ChangeTrainModifier(object trainData)
    {
        if (trainData is CoasterTrainData || trainData == null)
        {
            if (coasterTrainModifierData == null)
                return false;

            RemoveTrainModifier();
            return true;
        }
        else if (trainData is CoasterTrainModifierData)
        {
            CoasterTrainModifierData trainModifier = (CoasterTrainModifierData)trainData;

            if (coasterTrainModifierData == trainModifier)
                return false;

            RemoveTrainModifier();
            AddTrainModifier(trainModifier);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Subtracts the capacity bonus read at the card's current level and refreshes only the
    /// capacity total.
    /// </summary>
    private void RemoveTrainModifier()
    {
        if (coasterTrainModifierData != null)
        {
            int result_capacity;
            var hasValue = coasterTrainModifierData.GetBonusMaxCapacity(coasterTrainModifierData.GetCard().Level, out result_capacity);

            if (hasValue)
            {
                maxCapacityTotalBonus -= result_capacity;
                SetTotalCapacity();
            }

            coasterTrainModifierData = null;
        }
    }

    /// <summary>
    /// Does nothing when a train card is already set. Otherwise it adds the card's capacity bonus
    /// at its level and sends one Place event for its missions.
    /// </summary>
    private void AddTrainModifier(CoasterTrainModifierData coasterTrainModifierData)
    {
        if (this.coasterTrainModifierData == null)
        {
            this.coasterTrainModifierData = coasterTrainModifierData;

            int result_capacity;
            var hasValue = this.coasterTrainModifierData.GetBonusMaxCapacity(coasterTrainModifierData.GetCard().Level, out result_capacity);

            if (hasValue)
            {
                maxCapacityTotalBonus += result_capacity;
                SetTotalCapacity();
            }

            coasterTrainModifierData.DispatchMissionEvent(Evrivik.RCTM.GeneratedEnums.MissionActionEnum.Place, 1);
        }
    }

    /// <summary>
    /// A null or empty name clears the station card directly and shows the basic station, leaving
    /// storageTotalBonus unchanged. Otherwise the card is found by name, and a card of any other
    /// type is ignored. The field is set before ChangeStationModifier runs, so that call sees the
    /// same object and returns false: no storage bonus is added and no mission event is sent. The
    /// visuals are then changed explicitly.
    /// </summary>
    public void LoadStationModifier(string identificationName, Action<ParkEntity> successCallback)
    {
        if (identificationName == null || identificationName == String.Empty)
        {
            coasterStationModifierData = null;
            StationVisuals.ChangeToBasicStationVisuals(successCallback, entity);
            return;
        }

        BaseCardData basicCardData = CardDatabase.GetCardByIdentificationName(identificationName);

        BaseModifierData info = basicCardData as BaseModifierData;
        if (info is CoasterStationModifierData)
        {
            coasterStationModifierData = (CoasterStationModifierData)info;
            ChangeStationModifier(coasterStationModifierData, null);
            StationVisuals.ChangeStationVisuals(coasterStationModifierData.identificationName, successCallback, entity);
        }
    }

    /// <summary>
    /// Unlike the station load, a train card that is found goes through ChangeTrainModifier with
    /// the field unchanged. Unless it is already the current card, its capacity bonus is added and
    /// a Place mission event is sent. A null or empty name clears the field directly, leaving
    /// maxCapacityTotalBonus unchanged.
    /// </summary>
    public void LoadTrainModifier(string identificationName)
    {
        if (identificationName == null || identificationName == String.Empty)
        {
            coasterTrainModifierData = null;
            return;
        }

        BaseCardData basicCardData = CardDatabase.GetCardByIdentificationName(identificationName);

        BaseModifierData info = basicCardData as BaseModifierData;
        if (info is CoasterTrainModifierData)
        {
            ChangeTrainModifier((CoasterTrainModifierData)info);
        }
    }

    /// <summary>
    /// Whenever a train card is set, its name is used in place of the base coaster's train.
    /// </summary>
    public string GetTrainIDToUse()
    {
        if (coasterTrainModifierData == null)
            return baseCoasterData.GetCoasterTrainData().identificationName;
        else
            return coasterTrainModifierData.identificationName;
    }

    /// <summary>
    /// Clears the layout points and the stored layout. Only the three ratings are recomputed,
    /// because storage and capacity don't depend on the layout.
    /// </summary>
    public void ResetLayoutDependantStats()
    {
        TrackLayoutParameters = new Train.TrackLayoutParameters();
        layoutDependantStats.excitement = 0;
        layoutDependantStats.intensity = 0;
        layoutDependantStats.nausea = 0;

        SetTotalExcitement();
        SetTotalIntensity();
        SetTotalNausea();
    }

    /// <summary>
    /// Each insert adds its own inversion value, so one insert can count as several inversions or
    /// as none.
    /// </summary>
    public int GetNumberOfInversions()
    {

        int itemCount = specialInserts.Count;
        int inversionCount = 0;

        for (int i = 0; i < itemCount; i++)
        {
            inversionCount += specialInserts[i].inversion;
        }

        return inversionCount;
    }

    public int GetNumberOfSpecialInserts()
    {
        return specialInserts.Count;
    }

    /// <summary>
    /// Scores the given layout. Each of eight measures (length, air time, drops, inversions from
    /// inserts, banking, height, speed and duration) is placed under, on or over the coaster type's
    /// target. The value for that band is then added from each of the three tables to the layout
    /// points, which feed the three rating totals.
    /// </summary>
    public void ComputeLayoutDependantStats(Train.TrackLayoutParameters param)
    {
        TrackLayoutParameters = param;

        // Targets and thresholds depend on the coaster type. The three tables are read at
        // positions 0, 1 and 2 and used as the excitement, intensity and nausea tables, in that
        // order.
        CoasterLimitationData coasterLimitationData = CoasterDatabase.CoasterLimitationsDatabase[baseCoasterData.coasterType];
        CoasterSimulationEINValuesData excitementValuesData = CoasterDatabase.CoasterEINValues[0];
        CoasterSimulationEINValuesData intensityValuesData = CoasterDatabase.CoasterEINValues[1];
        CoasterSimulationEINValuesData nauseaValuesData = CoasterDatabase.CoasterEINValues[2];

        // Starts from zero so that repeated calls don't accumulate points.
        layoutDependantStats.excitement = 0;
        layoutDependantStats.intensity = 0;
        layoutDependantStats.nausea = 0;

        // Circuit not completed [not a circuit track].
        if (!param.completed)
        {
            // An unfinished circuit scores no layout points, but the totals are still rebuilt so
            // they fall back to bonus-only values.
            SetTotalExcitement();
            SetTotalIntensity();
            SetTotalNausea();
            return;
        }

        // Inversions are counted from the inserts, not from the layout parameters, so inserts must
        // be added before this call for their inversions to score.
        int inversionCount = GetNumberOfInversions();

        // Begin adding values to total layoutDependantStats.

        // Track length adjustments.
        if (param.length < coasterLimitationData.targetLength - coasterLimitationData.lengthThreshold)
        {
            // This branch runs only below target minus threshold, so the edges count as on target.
            // With a target of 100 and a threshold of 10, a length of 89 is under, 90 through 110
            // is on, and 111 is over. The other seven measures use the same three-way test.
            layoutDependantStats.excitement += excitementValuesData.underAverageLength;
            layoutDependantStats.intensity += intensityValuesData.underAverageLength;
            layoutDependantStats.nausea += nauseaValuesData.underAverageLength;
        }
        else if (param.length > coasterLimitationData.targetLength + coasterLimitationData.lengthThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.overAverageLength;
            layoutDependantStats.intensity += intensityValuesData.overAverageLength;
            layoutDependantStats.nausea += nauseaValuesData.overAverageLength;
        }
        else
        {
            layoutDependantStats.excitement += excitementValuesData.onAverageLength;
            layoutDependantStats.intensity += intensityValuesData.onAverageLength;
            layoutDependantStats.nausea += nauseaValuesData.onAverageLength;
        }

        // Air time adjustments.
        if (param.airTime < coasterLimitationData.targetAirTime - coasterLimitationData.airTimeThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.underAverageAirTime;
            layoutDependantStats.intensity += intensityValuesData.underAverageAirTime;
            layoutDependantStats.nausea += nauseaValuesData.underAverageAirTime;
        }
        else if (param.airTime > coasterLimitationData.targetAirTime + coasterLimitationData.airTimeThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.overAverageAirTime;
            layoutDependantStats.intensity += intensityValuesData.overAverageAirTime;
            layoutDependantStats.nausea += nauseaValuesData.overAverageAirTime;
        }
        else
        {
            layoutDependantStats.excitement += excitementValuesData.onAverageAirTime;
            layoutDependantStats.intensity += intensityValuesData.onAverageAirTime;
            layoutDependantStats.nausea += nauseaValuesData.onAverageAirTime;
        }

        // Drop adjustments.
        if (param.drops < coasterLimitationData.targetDrop - coasterLimitationData.dropThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.underAverageDrop;
            layoutDependantStats.intensity += intensityValuesData.underAverageDrop;
            layoutDependantStats.nausea += nauseaValuesData.underAverageDrop;
        }
        else if (param.drops > coasterLimitationData.targetDrop + coasterLimitationData.dropThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.overAverageDrop;
            layoutDependantStats.intensity += intensityValuesData.overAverageDrop;
            layoutDependantStats.nausea += nauseaValuesData.overAverageDrop;
        }
        else
        {
            layoutDependantStats.excitement += excitementValuesData.onAverageDrop;
            layoutDependantStats.intensity += intensityValuesData.onAverageDrop;
            layoutDependantStats.nausea += nauseaValuesData.onAverageDrop;
        }

        // Inversion adjustments.
        if (inversionCount < coasterLimitationData.targetInversion - coasterLimitationData.inversionThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.underAverageInversion;
            layoutDependantStats.intensity += intensityValuesData.underAverageInversion;
            layoutDependantStats.nausea += nauseaValuesData.underAverageInversion;
        }
        else if (inversionCount > coasterLimitationData.targetInversion + coasterLimitationData.inversionThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.overAverageInversion;
            layoutDependantStats.intensity += intensityValuesData.overAverageInversion;
            layoutDependantStats.nausea += nauseaValuesData.overAverageInversion;
        }
        else
        {
            layoutDependantStats.excitement += excitementValuesData.onAverageInversion;
            layoutDependantStats.intensity += intensityValuesData.onAverageInversion;
            layoutDependantStats.nausea += nauseaValuesData.onAverageInversion;
        }

        // Average banking adjustments.
        if (param.averageBanking < coasterLimitationData.targetBank - coasterLimitationData.bankThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.underAverageBank;
            layoutDependantStats.intensity += intensityValuesData.underAverageBank;
            layoutDependantStats.nausea += nauseaValuesData.underAverageBank;
        }
        else if (param.averageBanking > coasterLimitationData.targetBank + coasterLimitationData.bankThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.overAverageBank;
            layoutDependantStats.intensity += intensityValuesData.overAverageBank;
            layoutDependantStats.nausea += nauseaValuesData.overAverageBank;
        }
        else
        {
            layoutDependantStats.excitement += excitementValuesData.onAverageBank;
            layoutDependantStats.intensity += intensityValuesData.onAverageBank;
            layoutDependantStats.nausea += nauseaValuesData.onAverageBank;
        }

        // Average height adjustments.

        if (Mathf.RoundToInt(param.averageHeight / 10f) < coasterLimitationData.targetHeight - coasterLimitationData.heightThreshold)
        {
            // Average height is divided by 10 and rounded before the comparison, so the height
            // target is in those units. For example, 147 becomes 15, which with a target of 12 and
            // a threshold of 2 falls in the over band, since 15 is above 14.
            layoutDependantStats.excitement += excitementValuesData.underAverageHeight;
            layoutDependantStats.intensity += intensityValuesData.underAverageHeight;
            layoutDependantStats.nausea += nauseaValuesData.underAverageHeight;
        }
        else if (Mathf.RoundToInt(param.averageHeight / 10f) > coasterLimitationData.targetHeight + coasterLimitationData.heightThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.overAverageHeight;
            layoutDependantStats.intensity += intensityValuesData.overAverageHeight;
            layoutDependantStats.nausea += nauseaValuesData.overAverageHeight;
        }
        else
        {
            layoutDependantStats.excitement += excitementValuesData.onAverageHeight;
            layoutDependantStats.intensity += intensityValuesData.onAverageHeight;
            layoutDependantStats.nausea += nauseaValuesData.onAverageHeight;
        }

        // Average speed adjustments.
        if (param.averageSpeed < coasterLimitationData.targetSpeed - coasterLimitationData.speedThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.underAverageSpeed;
            layoutDependantStats.intensity += intensityValuesData.underAverageSpeed;
            layoutDependantStats.nausea += nauseaValuesData.underAverageSpeed;
        }
        else if (param.averageSpeed > coasterLimitationData.targetSpeed + coasterLimitationData.speedThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.overAverageSpeed;
            layoutDependantStats.intensity += intensityValuesData.overAverageSpeed;
            layoutDependantStats.nausea += nauseaValuesData.overAverageSpeed;
        }
        else
        {
            layoutDependantStats.excitement += excitementValuesData.onAverageSpeed;
            layoutDependantStats.intensity += intensityValuesData.onAverageSpeed;
            layoutDependantStats.nausea += nauseaValuesData.onAverageSpeed;
        }

        // Duration adjustments.
        if (param.duration < coasterLimitationData.targetDuration - coasterLimitationData.durationThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.underAverageDuration;
            layoutDependantStats.intensity += intensityValuesData.underAverageDuration;
            layoutDependantStats.nausea += nauseaValuesData.underAverageDuration;
        }
        else if (param.duration > coasterLimitationData.targetDuration + coasterLimitationData.durationThreshold)
        {
            layoutDependantStats.excitement += excitementValuesData.overAverageDuration;
            layoutDependantStats.intensity += intensityValuesData.overAverageDuration;
            layoutDependantStats.nausea += nauseaValuesData.overAverageDuration;
        }
        else
        {
            layoutDependantStats.excitement += excitementValuesData.onAverageDuration;
            layoutDependantStats.intensity += intensityValuesData.onAverageDuration;
            layoutDependantStats.nausea += nauseaValuesData.onAverageDuration;
        }

        SetTotalExcitement();
        SetTotalIntensity();
        SetTotalNausea();
    }

    /// <summary>
    /// Rounds the last stored layout length up, so 123.2 becomes 124.
    /// </summary>
    public int GetCoasterLength()
    {
        return Mathf.CeilToInt(TrackLayoutParameters.length);
    }

    /// <summary>
    /// Used as a value-type field, so its members start at zero and are written in place. Within
    /// this class, only ComputeLayoutDependantStats and ResetLayoutDependantStats change them.
    /// </summary>
    protected struct LayoutDependantStats
    {
        public int excitement;
        public int intensity;
        public int nausea;
    }
}

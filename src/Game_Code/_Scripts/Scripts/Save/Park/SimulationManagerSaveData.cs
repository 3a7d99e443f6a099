/*
 * Snapshots the simulation manager's state into public fields. SaveManager turns those fields into
 * JSON and stores them as Simulation.gd. Because SaveToPlayfab is true, it also passes them, with
 * IsPrivate false, to SocialPlatformsManager.SaveGame. CompileSaveData reads the park value, peep
 * generation, the initial and final values and change rates from the presimulation results, the
 * peep count curve, the last simulation time and the revenue and value ranges. JsonUtility matches
 * fields by name, so renaming or retyping a field means older saves no longer fill it.
 */
using System.Collections.Generic;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.SaveManager;

public class SimulationManagerSaveData : SaveData<SimulationManager, SimulationManagerSaveData>
{
    public override string SAVE_PATH
    {
        get { return "Simulation.gd"; }
    }
    
    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public override bool IsPrivate
    {
        get { return false; }
    }

    /// <summary>
    /// Stays empty unless a last simulation time exists when CompileSaveData runs. A later compile
    /// with no time keeps whatever string was set before, because the field is only ever assigned,
    /// never cleared.
    /// </summary>
    public string time = string.Empty;
    public float parkValue;
    public float peepGeneration;
    public float peepSatisfactionInitialValue;
    public float peepFunSatisfactionInitialValue;
    public float peepHygieneSatisfactionInitialValue;
    public float peepSatietySatisfactionInitialValue;
    public float peepSatisfactionFinalValue;
    public float peepFunSatisfactionFinalValue;
    public float peepHygieneSatisfactionFinalValue;
    public float peepSatietySatisfactionFinalValue;
    public float peepsInTheParkInitialValue;
    public float peepsInTheParkFinalValue;
    /// <summary>
    /// Only the amountOfPeeps of each curve point is kept, in curve order; nothing else on
    /// AmountOfPeepsPoint is saved.
    /// </summary>
    public int[] amountOfPeepsCurve;
    public float peepSatisfactionChangeRate;
    public float peepFunSatisfactionChangeRate;
    public float peepHygieneSatisfactionChangeRate;
    public float peepSatietySatisfactionChangeRate;
    public float peepAmountChangeRate;
    public float revenuePerHourMax;
    public float revenuePerHourMin;
    public float totalValueMax;
    public float totalValueMin;

    /// <summary>
    /// Each instance, including the empty one SaveManager.Load creates before filling it from JSON,
    /// goes through AddToServerSaveSystem.
    /// </summary>
    public SimulationManagerSaveData()
    {
        AddToServerSaveSystem();
    }

    /// <summary>
    /// Fills this instance in place and returns it, so the same object is both the snapshot and the
    /// result. Initial, final and change-rate values come straight from ResultsFromPresimulation,
    /// with the presimulation prefix dropped from the names.
    /// </summary>
    protected override SimulationManagerSaveData CompileSaveData(SimulationManager parkToSave)
    {
        parkValue = parkToSave.ParkValue;
        peepGeneration = parkToSave.PeepGeneration;
        peepSatisfactionFinalValue = parkToSave.ResultsFromPresimulation.presimulationSatisfactionFinalValue;
        peepFunSatisfactionFinalValue = parkToSave.ResultsFromPresimulation.presimulationFunSatisfactionFinalValue;
        peepHygieneSatisfactionFinalValue = parkToSave.ResultsFromPresimulation.presimulationHygieneSatisfactionFinalValue;
        peepSatietySatisfactionFinalValue = parkToSave.ResultsFromPresimulation.presimulationSatietySatisfactionFinalValue;
        peepSatisfactionInitialValue = parkToSave.ResultsFromPresimulation.presimulationSatisfactionInitialValue;
        peepFunSatisfactionInitialValue = parkToSave.ResultsFromPresimulation.presimulationFunSatisfactionInitialValue;
        peepHygieneSatisfactionInitialValue = parkToSave.ResultsFromPresimulation.presimulationHygieneSatisfactionInitialValue;
        peepSatietySatisfactionInitialValue = parkToSave.ResultsFromPresimulation.presimulationSatietySatisfactionInitialValue;
        peepSatisfactionChangeRate = parkToSave.ResultsFromPresimulation.peepSatisfactionChangeRate;
        peepFunSatisfactionChangeRate = parkToSave.ResultsFromPresimulation.peepFunSatisfactionChangeRate;
        peepHygieneSatisfactionChangeRate = parkToSave.ResultsFromPresimulation.peepHygieneSatisfactionChangeRate;
        peepSatietySatisfactionChangeRate = parkToSave.ResultsFromPresimulation.peepSatietySatisfactionChangeRate;
        peepAmountChangeRate = parkToSave.ResultsFromPresimulation.peepAmountChangeRate;
        peepsInTheParkInitialValue = parkToSave.ResultsFromPresimulation.presimulationPeepsInTheParkInitialValue;
        peepsInTheParkFinalValue= parkToSave.ResultsFromPresimulation.presimulationPeepsInTheParkFinalValue;
        
        List<SimulationManager.AmountOfPeepsPoint> amountOfPeepsPoints = new List<SimulationManager.AmountOfPeepsPoint>();
        amountOfPeepsPoints = parkToSave.AmountOfPeepsCurve;
        // The array length follows the curve's Count, so an empty curve saves an empty array; for
        // example, points holding 5, 12 and 8 peeps save as [5, 12, 8].
        amountOfPeepsCurve = new int[amountOfPeepsPoints.Count];
        for (int i = 0, tmax = amountOfPeepsCurve.Length; i < tmax; i++)
        {
            amountOfPeepsCurve[i] = amountOfPeepsPoints[i].amountOfPeeps;
        }

        // DateTime2String is reached only when there is a value, so a missing time never
        // overwrites a string saved earlier.
        if (parkToSave.TimeForLastSimulation.HasValue)
            time = JsonUtilityX.DateTime2String(parkToSave.TimeForLastSimulation);

        revenuePerHourMax = parkToSave.RevenuePerHourMax;
        revenuePerHourMin = parkToSave.RevenuePerHourMin;
        totalValueMax = parkToSave.TotalValueMax;
        totalValueMin = parkToSave.TotalValueMin;
        
        return this;
    }
}

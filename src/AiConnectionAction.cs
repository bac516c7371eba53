using System.Collections.Generic;
using TrueSync;

public class AiConnectionAction : AiAction
{
	private int startCityID;
	private int targetCityID;
	
	public AiConnectionAction (City cityA, City cityB) : this(cityA.LocationID, cityB.LocationID){				
	}
	
	public AiConnectionAction (int startCityID, int targetCityID){
		this.startCityID = startCityID;
		this.targetCityID = targetCityID;
	}
	
	public override void ExecuteAction(ActionsController playerController){
		playerController.EstablishConnection(startCityID, targetCityID);
	}

	/// <summary>
	/// Returns zero for moves that are not possible or not worth it; otherwise a higher value is
	/// better.
	/// </summary>
	protected override FP CalculateActionValue(ActionsController playerController){
		int playerId = playerController.player.PlayerID;
		City startCity = GameStateManager.GetMap().GetCityByID(startCityID);
		City targetCity = GameStateManager.GetMap().GetCityByID(targetCityID);
		if( startCity.OwnerID != playerId ){
			return FP.Zero;
		}
		if(startCity.HasActiveConnectionToCity(targetCityID)){
			return FP.Zero;
		}
		if(startCity.NumOfUnits == 0){
			return FP.Zero; // Try to avoid running this
		}
		
		// collect units for counter calculation
		List<Unit> enemyUnits = new List<Unit>();
		List<Unit> ownUnits = new List<Unit>();
		List<Unit> allUnits = new List<Unit>();
		allUnits.AddRange(startCity.Stack.Units);
		allUnits.AddRange(targetCity.Stack.Units);
		// Units already travelling on the connection also count in the fight.
		allUnits.AddRange(startCity.GetConnectionToCity(targetCity.LocationID).Units);
		
		foreach(Unit unit in allUnits){
			if(unit.OwnerID == playerId){
				ownUnits.Add(unit);
			} else {
				enemyUnits.Add(unit);
			}
		}
		
		// calculate counter value
		// positive figure indicates we are stronger, negative figure indicates we are weaker
		FP totalCounterValue = FP.Zero;
		
		foreach(Unit ownUnit in ownUnits){
			foreach(Unit enemyUnit in enemyUnits){
				totalCounterValue += GetUnitCounterValue(enemyUnit.UnitClass, ownUnit.UnitClass);
			}
		}
		
		if(totalCounterValue < FP.Zero){ // we are weaker...
			return FP.Zero; // Try to avoid running this
		}
		
		// With no enemy units there are no pairs to score, so an undefended target the AI does not
		// own gets a fixed 20.
		if(enemyUnits.Count == 0 && ownUnits.Count > 0 && targetCity.OwnerID != playerId){
			totalCounterValue = 20;
		}
		
		FP actionValue = FP.Zero;
		actionValue += totalCounterValue;
		
		// If we capture enemy ground
		if(targetCity.OwnerID != playerId){
			actionValue += FP.One; // attack massively outweights destruction of military units
		}
		
		// Stack is max full?
		if(startCity.Stack.GetStackSize() == startCity.Stack.GetMaxStackSize()){
			// A full stack adds 10 so that its units are moved out first.
			actionValue += 10; // this should be top prio...
		}
		
		return actionValue;
	}

	public int StartCityID {
		get {
			return startCityID;
		}
		set {
			startCityID = value;
		}
	}

	public int TargetCityID {
		get {
			return targetCityID;
		}
		set {
			targetCityID = value;
		}
	}
}

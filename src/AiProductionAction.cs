/*
 * Scores playing one production card in one city for the AI and issues it as a card applied to
 * that province. A full city scores -10000. A city the player does not own, a city already
 * producing, or a card the player cannot afford scores 0. Otherwise, a base of 2 plus a counter
 * value is scaled by free capacity and by the city's production rate for the unit type. The
 * counter value is gathered breadth-first over connected cities, halving in weight with each step.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TrueSync;
using UnityEngine;

public class AiProductionAction : AiAction
{
	private int cityID;
	private Production production;
	
	public AiProductionAction (City city, Production production) {
		cityID = city.LocationID;
		this.production = production;
	}
	public Production Production {
		get {
			return production;
		}
	}
	
	public override void ExecuteAction(ActionsController playerController){
		playerController.ApplyCardToProvince(production.CardTypeID, cityID, -1);
	}
	protected override FP CalculateActionValue(ActionsController playerController)
	{
		City city = GameStateManager.GetMap().GetCityByID(cityID);
		FP freeCapacity = city.Stack.GetMaxStackSize() - city.Stack.GetStackSize();
		FP freeCapacityFactor = 1;
		
		// If the city can not produce anymore, don't use it
		if (freeCapacity == FP.Zero)
		{
			return -10000;
		}
		
		if (freeCapacity < production.SpawnAmount)
		{
			// Partial room scales the score down: 2 free slots for a spawn of 4 give a factor of
			// 0.5.
			freeCapacityFactor = freeCapacityFactor * freeCapacity / production.SpawnAmount;
		}
		
		//Init Correction
		if (city.OwnerID != playerController.PlayerID)
		{
			return 0;
		}
		
		//Init Correction, dont add production in produced cities
		if (city.Production != null)
		{
			return 0;
		}
		
		if(playerController.player.ActionPoints < production.ActionPointCosts){
			return 0;
		}
		
		if(city.Production != null){
			freeCapacityFactor /= 2;
		}

		freeCapacityFactor *= city.GetProductionRate(production.UnitClass.UnitTypeID);
		FP unitCounteringValue = 2;
		unitCounteringValue += GetTotalUnitCounterValue(playerController, city);
		if(unitCounteringValue < FP.Zero){
			// With a factor of 0.5, -2 becomes -4 here, while a positive 4 becomes 2 below, so a
			// small factor pushes negative scores further down.
			unitCounteringValue /= freeCapacityFactor; // reduce more massively, if we have no skillpoints available
		} else {
			unitCounteringValue *= freeCapacityFactor; // only reduce possitive values to not favour production of counters
		}
		
		return unitCounteringValue;
	}
	
	private FP GetCityCounterValue(ActionsController playerController, City city, List<int> processedConnections)
	{	
		FP counterValue = FP.Zero;
		
		foreach (Connection connection in city.Connections)
		{
			// processedConnections is shared across the whole search, so each connection's units
			// count once, at the weight of the first city that reaches it.
			if (processedConnections.Contains(connection.ConnectionID)) {
				// A connection already counted from an earlier city is skipped; the city's other
				// connections still count.
				continue;
			} else {
				processedConnections.Add(connection.ConnectionID);
			}
			
			foreach (Unit unit in connection.Units)
			{
				if (unit.OwnerID != playerController.PlayerID)
				{
					counterValue += GetUnitCounterValue(unit.UnitClass, production.UnitClass);
				}
			}
		}
		
		foreach (Unit unit in city.Stack.Units)
		{
			if (unit.OwnerID != playerController.PlayerID)
			{
				counterValue += GetUnitCounterValue(unit.UnitClass, production.UnitClass);
			}
		}
		
		return counterValue;
	}
	
	private FP GetTotalUnitCounterValue(ActionsController playerController, City city)
	{
		FP totalUnitCounterValue = FP.Zero;
		
		Queue<City> queue = new Queue<City>();
		Queue<int> radiusQueue = new Queue<int>();
		List<int> processed = new List<int>();
		List<int> processedConnections = new List<int>();
		
		queue.Enqueue(city);
		radiusQueue.Enqueue(1);
		
		while(queue.Count > 0)
		{
			City current = queue.Dequeue();
			int currentRadius = radiusQueue.Dequeue();
			processed.Add(current.LocationID);
			// The weight is 1 / 2^(radius - 1): 1 for the city itself, 0.5 for neighbours and 0.25
			// for cities two steps out.
			totalUnitCounterValue += GetCityCounterValue(playerController, current, processedConnections) * (1f / Mathf.Pow(2, currentRadius - 1));
			
			foreach(City next in current.ConnectedCities)
			{
				if (!processed.Contains(next.LocationID))
				{
					// Marked when queued, so a city reached from two queued neighbours is scored once.
					processed.Add(next.LocationID);
					queue.Enqueue(next);
					radiusQueue.Enqueue(currentRadius + 1);
				}
			}
		}
		Debug.Log("counter value for unit "+ production.UnitClass.Name +" in city "+ city.name +" is: " + totalUnitCounterValue);
		
		return totalUnitCounterValue;
	}
}

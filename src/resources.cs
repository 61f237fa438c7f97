/*
 * Loads the prefabs the board is built from, and picks config.MAX_GEM_TYPES distinct gem prefabs
 * at random from the Gems folder.
 */
using UnityEngine;
using System.Collections.Generic;
public class resources {
	public GameObject backgroundBlock;
	
	public GameObject[] gems;
	
	public Object[] bkgStates;
	
	public Object[] gemPool;
	public Object[] gemTypes = new Object[config.MAX_GEM_TYPES];
	
	public resources ()
	{
			
	}
	
	
	
	public void LoadAll ()
	{
		backgroundBlock = (GameObject)Resources.Load("BackgroundBlock");
		bkgStates = Resources.LoadAll("Bkg");
		
		gemPool = Resources.LoadAll("Gems");
		var rand = new System.Random();
		var usedNumbers = new List<int>();
		for(int i = 0; i < config.MAX_GEM_TYPES; i++)
		{
			// Next(0, 7) gives 0 to 6, so the retry loop ends only when MAX_GEM_TYPES is at most
			// seven.
			int curValue = rand.Next(0, 7);
			while(usedNumbers.Exists(delegate(int value) {
				return value == curValue;
			}))
			{
				curValue = rand.Next(0, 7);
			}
			usedNumbers.Add(curValue);
			
			gemTypes[i] = gemPool[curValue];
		}
	}
}

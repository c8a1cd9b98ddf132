using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pet on the battle map. Pets are not Agents, so the game's pause reaches them through
/// set_game_pause_pet, which stops and restarts every pet's own tweens.
/// </summary>
public class PetProc : KgUnit
{
	public static List<PetProc> s_listPet = new List<PetProc>();	//<! 전장에 나온 펫

	void OnEnable()
	{
		enable_unit();
		s_listPet.Add(this);
	}

	void OnDisable()
	{
		disable_unit();
		s_listPet.Remove(this);
	}

	public static void set_game_pause_pet(bool _pause)
	{
		for (int i = 0; i < s_listPet.Count; ++i)
		{
			if (_pause)
			{
				s_listPet[i].pause();
			}
			else
			{
				s_listPet[i].resume();
			}
		}
	}
}

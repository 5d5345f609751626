/*
 * Stores one stage's progress as three difficulty levels, each with five slots of integer stars,
 * chests and best times, all starting at zero. Any non-zero star value counts as earned, and the
 * queries return 0 or false on null arrays.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class StageProgress
{
    public const int MaxDifficulties = 3;

	[System.Serializable]
	public class DifficultyProgress
	{
		public const int MaxStars = 5;
		
		public int[] Stars;
		public int[] Chests;
        public int[] BestTimes;
		
		public DifficultyProgress()
		{
			Stars = new int[MaxStars];
			Chests = new int[MaxStars];
            BestTimes = new int[MaxStars];
			for(int i = 0; i < Stars.Length; i++)
			{
				Stars[i] = 0;
				Chests[i] = 0;
                BestTimes[i] = 0;
			}
		}
		
		/// <summary>
		/// Only Stars is inspected, so Chests and BestTimes never change the count.
		/// </summary>
		public int Count()
		{
			int count = 0;
			if(Stars != null)
			{
				for(int i = 0; i < Stars.Length; i++)
				{
					if(Stars[i] != 0)
						count++;
				}
			}
			return count;
		}
	}
	
    public DifficultyProgress[] Difficulty;
	
	public StageProgress()
	{
        Difficulty = new DifficultyProgress[MaxDifficulties];
        for (int i = 0; i < Difficulty.Length; i++)
        {
            Difficulty[i] = new DifficultyProgress();
        }
	}
	
	/// <summary>
	/// With the default sizes the total ranges from 0 to 3 × 5 = 15.
	/// </summary>
	public int TotalCount()
	{
		int count = 0;
		if(Difficulty != null)
		{
            for (int i = 0; i < Difficulty.Length; i++)
			{
                count += Difficulty[i].Count();
			}
		}
		return count;
	}
	
	/// <summary>
	/// An index at or past the array length returns 0, so Count(3) is 0 with three difficulties.
	/// </summary>
	public int Count(int difficulty)
	{
		int count = 0;
		if(Difficulty != null)
		{
			if(Difficulty.Length > difficulty)
			{
                count = Difficulty[difficulty].Count();				
			}
		}
		return count;
	}
	
	public bool Star(int difficulty, int starIndex)
	{
        if (Difficulty != null && Difficulty.Length > difficulty)
        {
            if (Difficulty[difficulty].Stars != null && Difficulty[difficulty].Stars.Length > starIndex)
            {
                return Difficulty[difficulty].Stars[starIndex] != 0;
            }
        }
		return false;
	}		  
}

/*
 * Shows an act's star progress as "current/max" text on the attached SpriteText. Start skips
 * negative act numbers, and ProcessText keeps rescheduling itself until both the act option and
 * the user are loaded. The static GetStarCounts and GetStarCountString do the counting and
 * formatting, so other code can call them without this component.
 */
using UnityEngine;

using static QuavaVoAPIModels;

[RequireComponent(typeof(SpriteText))]
public class ActStarProgress : MonoBehaviour 
{
	public int m_ActNumber;

	public void Start ()
	{
		if (m_ActNumber < 0)
			return;

		ProcessText();
	}

	private void ProcessText()
	{
		QuavaVoAPIModels.Option option = EndGamesAPIUtilities.GetActOption(m_ActNumber);

		if (option == null)
		{
			// Invoke with zero delay schedules another attempt instead of blocking, so the text
			// fills in once the act data arrives.
			Invoke("ProcessText", 0.0f);
			return;
		}

		bool bUserLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref bUserLoaded);

		if (!bUserLoaded)
		{
			Invoke("ProcessText", 0.0f);
			return;
		}

		string outputText = GetStarCountString (option);

		var sptext = GetComponent<SpriteText>();
		
		if (null != sptext && sptext.Text != outputText)
		{
			sptext.Text = outputText;
		}
	}

	public static void GetStarCounts(Option actOption, out int curStars, out int maxStars)
	{
		curStars = maxStars = 0;

		if (actOption == null || actOption.Children == null)
		{
			return;
		}
		
		int actNum = int.Parse(actOption.GetExtra ("act"));
		
		foreach (QuavaVoAPIModels.Option option in actOption.Children.Values)
		{
			if (option.Type != "stage")
			{
				continue;
			}
			
			UserOption uopt = option.GetSiblingValues(option.OptionID);
			
			if (uopt != null)
			{
				var stages = uopt.DeserializeData<StageProgress>();
				if (stages != null)
				{
					curStars += stages.TotalCount();
				}
			}
			
			// Max stars grow once for each stage child, even when it has no saved progress. With 3
			// stages, 2 difficulties and 3 challenges, max is 3 × 2 × 3 = 18.
			maxStars += EndGamesAPIUtilities.GetNumDifficulties(actNum) * EndGamesAPIUtilities.GetNumChallenges (actNum);
		}	
	}
	
	public static string GetStarCountString(Option actOption)
	{
		int curStars, maxStars; 
		GetStarCounts (actOption, out curStars, out maxStars);

		// Max is zero for a null act or one with no stage children, which shows "---" in place of
		// "0/0".
		if(maxStars <= 0)
		{
			return "---";
		}
		else
		{
			return curStars.ToString() + "/" + maxStars.ToString();
		}
	}
}

/*
 * Builds the table of Tech objects from the "tech" options and answers GetTechByOptionID lookups
 * from it. The table is rebuilt at Start if still empty and again on each LoadOptionsComplete.
 * TechLoaded is broadcast after a build that found options.
 */
using UnityEngine;
using System.Collections.Generic;
using static QuavaVoAPIModels;

public class TechManager : MonoBehaviour
{
	protected Dictionary< int, Tech > m_TechList = new Dictionary< int, Tech >();

	private void Start()
	{
		if( m_TechList.Count == 0 )
		{	// Always process the tech available!
			ProcessTech();
		}
	}

	private void OnEnable()
	{
		Messenger.AddListener( gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete );
		Messenger< int, Tech >.AddListener( gameObject, "GetTechByOptionID", OnGetTechByOptionID );
	}

	private void OnDisable()
	{
		Messenger.RemoveListener( gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete );
		Messenger< int, Tech >.RemoveListener( gameObject, "GetTechByOptionID", OnGetTechByOptionID );		
	}

	private void OnLoadOptionsComplete()
	{
		ProcessTech();
	}

	private void ProcessTech()
	{		
		m_TechList.Clear();
		string key = "tech";
		Dictionary< int, Option > allTech = null;
		Messenger< string, Dictionary< int, Option > >.BroadcastToAllListeners( "DrameLor:GetOptionsByType", ref key, ref allTech );
		// With no options the table stays empty and TechLoaded is not sent.
		if( null == allTech || !( allTech.Count > 0 ) )
		{
			return;
		}

		foreach( Option tech in allTech.Values )
		{
			if( null == tech.Extra || 0 == tech.Extra.Length )
			{
				continue;
			}

			Tech parsedTech = new Tech();
			parsedTech.m_OptionID = tech.OptionID;
			parsedTech.m_Name = tech.Name;
			parsedTech.m_Description = tech.Description;

			string[] optionParts = tech.Extra.Split( new char[] { '|' } );

			foreach( string extra in optionParts )
			{
				string[] extraPair = extra.Split( new char[] { '@' } );
				if( extraPair.Length == 2 )
				{
					switch( extraPair[0] )
					{
					case "tier":
						parsedTech.m_Tier = int.Parse( extraPair[1] );
						break;
					case "msg":
						parsedTech.m_Message = extraPair[1];
						break;
					case "val":
						// Invariant culture makes "1.5" parse the same way whatever the device
						// locale.
						parsedTech.m_Value = float.Parse( extraPair[1], System.Globalization.CultureInfo.InvariantCulture );
						break;
					case "icon":
						parsedTech.m_Icon = extraPair[1];
						break;
					}
				}
			}

			m_TechList.Add( parsedTech.m_OptionID, parsedTech );
		}

		Messenger.BroadcastToAllListeners( "TechLoaded" );
	}

	private void OnGetTechByOptionID( ref int optionID, ref Tech tech )
	{
		// TryGetValue sets tech to null when the id is unknown, overwriting anything an earlier
		// listener supplied.
		m_TechList.TryGetValue( optionID, out tech );
	}
	

}

/*
 * Static helpers for uLink BitStream serialization that skip small changes and pack values
 * tightly. On write, each fuzzy method sends Current only when it differs from Last by more than a
 * threshold; otherwise it resends Last, so the stream carries the same fields either way. The
 * returned bool tells the caller whether to store Current as the new Last. On read, the value goes
 * into Current and true is returned. Both ends must call matching methods with the same arguments
 * in the same order.
 */
using UnityEngine;

public class NetworkHelpers
{
	//---------
	// Serialization fuzzy helpers. Return TRUE when you should update the variables used for comparison
	public static bool IsApproxEqual(Vector3 Left, Vector3 Right, float ThresholdSq)
	{
		// Thresholds are squared distances, so a limit of 0.1 units is passed as 0.01.
		if ((Left-Right).sqrMagnitude > ThresholdSq)
		{
			return false;
		}
		return true;
	}
	
	public static bool NeedsFuzzySerialize(Vector3 Current, Vector3 Last, float DifferenceSq, bool SendZero)
	{
		bool retVal = false;
		if ((Current-Last).sqrMagnitude > DifferenceSq)
		{
			retVal = true;
		}
		else if (SendZero)
		{
			if (IsApproxEqual(Current, Vector3.zero, 0.001f))
			{
				if (IsApproxEqual(Last, Vector3.zero, 0.001f) == false)
				{
					retVal = true;
				}
			}
		}
		return retVal;
	}
	
	public static bool FuzzySerialize(ref uLink.BitStream stream, ref Vector3 Current, ref Vector3 Last, float DifferenceSq, bool SendZero)
	{
		if (stream.isWriting)
		{
			if (NeedsFuzzySerialize(Current, Last, DifferenceSq, SendZero))
			{
				stream.Serialize(ref Current);
				return true;
			}
			else
			{				
				stream.Serialize(ref Last);
				return false;
			}
		}
		else
		{
			stream.Serialize(ref Current);
			return true;
		}
	}
	//------------

	//-------------
	// Serialization fuzzy 2d helpers.  Ingores the Z axis. Return TRUE when you should update the variables used for comparison
	public static bool NeedsFuzzy2DSerialize(Vector3 Current, Vector3 Last, float DifferenceSq, bool SendZero)
	{
		bool retVal = false;
		Vector3 CurrentZ = Current-Last;
		// Only the x and y difference counts toward the threshold; the zero test below still uses
		// all three axes.
		CurrentZ.z = 0.0f;
		if (CurrentZ.sqrMagnitude > DifferenceSq)
		{
			retVal = true;
		}
		else if (SendZero)
		{
			if (IsApproxEqual(Current, Vector3.zero, 0.001f))
			{
				if (IsApproxEqual(Last, Vector3.zero, 0.001f) == false)
				{
					retVal = true;
				}
			}
		}
		return retVal;
	}
	
	public static bool Fuzzy2DSerialize(ref uLink.BitStream stream, ref Vector3 Current, ref Vector3 Last, float DifferenceSq, bool SendZero)
	{
		if (stream.isWriting)
		{
			if (NeedsFuzzy2DSerialize(Current, Last, DifferenceSq, SendZero))
			{
				stream.Serialize(ref Current.x);
				stream.Serialize(ref Current.y);
				return true;
			}
			else
			{
				stream.Serialize(ref Last.x);
				stream.Serialize(ref Last.y);
				return false;
			}
		}
		else
		{
			// Only x and y are read, and Current.z keeps whatever it held.
			stream.Serialize(ref Current.x);
			stream.Serialize(ref Current.y);
			return true;
		}
	}
	
	public static void Serialize2D(ref uLink.BitStream stream, ref Vector3 Current)
	{
		stream.Serialize(ref Current.x);
		stream.Serialize(ref Current.y);
	}
	//-------------
	//-------------
	// Serialization fuzzy rotation helpers between two quaternions.  Return TRUE when you should update the variables used for comparison
	public static bool NeedsFuzzySerialize(Quaternion Current, Quaternion Last, float DegreesDifference)
	{
		float anglediff = Quaternion.Angle(Current, Last);
		if (anglediff > DegreesDifference)
		{
			return true;
		}
		return false;
	}
	
	public static bool FuzzySerialize(ref uLink.BitStream stream, ref Quaternion Current, ref Quaternion Last, float DegreesDifference)
	{
		if (stream.isWriting)
		{			
			if (NeedsFuzzySerialize(Current, Last, DegreesDifference))
			{
				stream.Serialize(ref Current);
				return true;
			}
			else
			{
				stream.Serialize(ref Last);
				return false;
			}
		}
		else
		{
			stream.Serialize(ref Current);
			return true;
		}
	}
	
	public static bool NeedsFuzzy2DSerialize(Quaternion Current, Quaternion Last, float DegreesDifference)
	{
		Vector3 CurrentEuler = Current.eulerAngles;
		Vector3 LastEuler = Last.eulerAngles;
		// DeltaAngle wraps, so 359 and 1 degrees differ by 2, not 358.
		float anglediffZ = Mathf.Abs(Mathf.DeltaAngle(CurrentEuler.z, LastEuler.z));
		if ( anglediffZ > DegreesDifference )
		{
			return true;
		}
		return false;
	}
	
	public static bool Fuzzy2DSerialize(ref uLink.BitStream stream, ref Quaternion Current, ref Quaternion Last, float DegreesDifference)
	{
		if (stream.isWriting)
		{
			Vector3 CurrentEuler = Current.eulerAngles;
			Vector3 LastEuler = Last.eulerAngles;
			float anglediffZ = Mathf.Abs(Mathf.DeltaAngle(CurrentEuler.z, LastEuler.z));
			if ( anglediffZ > DegreesDifference )
			{
				stream.Serialize(ref CurrentEuler.z);
				return true;
			}
			else
			{				
				stream.Serialize(ref LastEuler.z);
				return false;
			}
		}
		else
		{
			// Starts from Current's own euler angles so only z is replaced, keeping the receiver's
			// x and y.
			Vector3 ReceiveAngles = Current.eulerAngles;
			stream.Serialize(ref ReceiveAngles.z);
			Current = Quaternion.Euler(ReceiveAngles);
			return true;
		}
	}
	
	public static void Serialize2D(ref uLink.BitStream stream, ref Quaternion Current)
	{
		if (stream.isWriting)
		{
			Vector3 CurrentEuler = Current.eulerAngles;
			stream.Serialize(ref CurrentEuler.z);
		}
		else
		{
			Vector3 ReceiveAngles = Current.eulerAngles;
			stream.Serialize(ref ReceiveAngles.z);			
			Current = Quaternion.Euler(ReceiveAngles);
		}
	}
	//-------------

	//--------------
	// Serialize a float as a byte
	public static void SerializeFloatAsByte(ref uLink.BitStream stream, ref float FloatValue, float Min, float Max)
	{
		if (stream.isWriting)
		{ 
			float NormalizedValue = (FloatValue-Min)/(Max-Min);
			// Maps Min..Max onto 0..255, and the cast truncates. For example, the middle of the
			// range writes 127 and reads back at about 0.498 of the range. Values outside Min..Max
			// are not clamped.
			char ShortValue = (char) (NormalizedValue*255.0f);
			stream.Serialize(ref ShortValue);
		}
		else
		{
			char ShortValue = '\0';
			stream.Serialize(ref ShortValue);
			float NormalValue = (1.0f*ShortValue) / 255.0f;
			FloatValue = (NormalValue)*(Max-Min) + Min;
		}
	}
	
	//
	// Serialize a float as a short
	public static void SerializeFloatAsShort(ref uLink.BitStream stream, ref float FloatValue, float Min, float Max)
	{
		if (stream.isWriting)
		{ 
			float NormalizedValue = (FloatValue-Min)/(Max-Min);
			// Maps Min..Max onto -32767..32767, with the top end held at 32767. The midpoint writes 0 and reads back just under
			// itself.
			short ShortValue = (short) Mathf.Min(NormalizedValue*65535.0f - 32767.0f, 32767.0f);
			stream.Serialize(ref ShortValue);
		}
		else
		{
			short ShortValue = 0;
			stream.Serialize(ref ShortValue);
			// This is the inverse of the write mapping: -32767 reads as Min and 32767 reads as
			// Max.
			float NormalValue = (ShortValue + 32767.0f) / 65535.0f;
			FloatValue = (NormalValue)*(Max-Min) + Min;
		}
	}     

	/// <summary>
	/// True when the object carries a uLink NetworkView or a NetworkOneOff component; only those
	/// two are checked.
	/// </summary>
	public static bool IsServerOnlyCreation(GameObject TestObject)
	{
		if (TestObject.GetComponent<uLink.NetworkView>() != null)
			return true;
		if (TestObject.GetComponent<NetworkOneOff>() != null)
			return true;
		return false;
	}
}

/*
 * ResetIdleTimer runs an empty try block and logs any exception through Debug.LogException.
 */
using UnityEngine;
using System;

public static class PowerSaveUtility 
{
	public static void ResetIdleTimer () 
	{
		try 
		{

		}
		catch (Exception e)
		{
			Debug.LogException (e);
		}
	}
}

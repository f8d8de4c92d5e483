/*
 * Purchase stubs: every query returns false, and the price, purchase and restore calls do nothing.
 */
using UnityEngine;

public class NativeWrapper
{
	public static bool native_CanMakePayments()
	{
		return false;
	}
	
	public static void native_GetPrice()
	{
	}
	
	public static void native_Purchase()
	{
	}
	
	public static bool native_HasPurchasedAnything()
	{
		return false;
	}
	
	public static bool native_IsLevelPurchased()
	{
		return false;
	}
	
	public static void native_Restore()
	{
	}
}

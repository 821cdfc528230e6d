/*
 * Component whose only member is a static flag that always reports false.
 */
using UnityEngine;

public class DebugGameSpeed : MonoBehaviour
{
	public static bool IsForwarding { get {return false;} }
}

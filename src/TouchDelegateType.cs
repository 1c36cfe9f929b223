/*
 * Touch delegate kinds, with entity valued 0 and hero valued 1.
 */
using UnityEngine;


public enum TouchDelegateType
{
	entity,
	hero,
}

/*
 * CAN addressing modes with explicit values 0 to 5; each carries a Description attribute, readable
 * through reflection, giving its display text.
 */
using System.ComponentModel;

namespace Torronix.ApciPlus.Rp1210
{
	public enum CanType
	{
		[Description("11 bit CAN")]
		StandardCan = 0,
		[Description("29 bit CAN")]
		ExtendedCan = 1,
		[Description("11 bit CAN with ISO 15765 style extended addressing")]
		StandardCanIso15765Extended = 2,
		[Description("29 bit CAN with ISO 15765 style extended addressing")]
		ExtendedCanIso15765Extended = 3,
		[Description("CAN can be received, 11 bit")]
		StandardMixedCanIso15765 = 4,
		[Description("CAN can be received, 29 bit")]
		ExtendedMixedCanIso15765 = 5
	}
}

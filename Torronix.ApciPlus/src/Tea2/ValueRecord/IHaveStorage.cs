/*
 * Exposes stored values as a double array, set through SetValue.
 */
namespace Torronix.ApciPlus.Tea2.ValueRecord
{
	interface IHaveStorage
	{
		double[] DataArray { get; }
		void SetValue(double[] values);
	}
}

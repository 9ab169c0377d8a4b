/*
 * Null test as an operator; a non-nullable value type always gives false.
 */
namespace ViperMaxOperators
{
	public static class UtilityOps
	{
		public static bool IsNull<T>(T x)
		{
			return x == null;
		}
	}
}

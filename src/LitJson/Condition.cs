#region Header
/**
 * Condition.cs
 *   JSON to .Net object and object to JSON conversions.
 **/
#endregion


namespace LitJson
{
	/// <summary>
	/// Internal. Members number 0 to 4 in order, with InArray as the default.
	/// </summary>
	internal enum Condition
	{
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}
}

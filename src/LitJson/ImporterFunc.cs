#region Header
/**
 * ImporterFunc.cs
 *   Delegates used by JsonMapper.
 **/
#endregion




namespace LitJson
{
	/// <summary>
	/// The untyped form returns object, so value results are boxed and need a cast.
	/// </summary>
	internal delegate object ImporterFunc (object input);
	public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}

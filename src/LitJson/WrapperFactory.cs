#region Header
/**
 * WrapperFactory.cs
 *   Generic type for allowing the creation of control structures for
 *   storing JSON data (the wrappers) to be used with {@link ILProtocol}.
 **/
#endregion


namespace LitJson
{
	/// <summary>
	/// Takes no arguments, so any wrapper setup must come from the factory itself.
	/// </summary>
	public delegate IJsonWrapper WrapperFactory ();
}

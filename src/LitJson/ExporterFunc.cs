#region Header
/**
 * ExporterFunc.cs
 *   Delegates used by JsonMapper.
 **/
#endregion




namespace LitJson
{
	/// <summary>
	/// The object form boxes value types, while the generic form takes T directly.
	/// </summary>
	internal delegate void ExporterFunc (object obj, JsonWriter writer);
	public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}

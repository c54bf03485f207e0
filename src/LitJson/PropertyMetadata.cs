#region Header
/**
 * PropertyMetadata.cs
 *   Stores information about an object's property for internal use
 *   of JsonData and JsonMapper.
 **/
#endregion


using System;
using System.Reflection;


namespace LitJson
{
	/// <summary>
	/// A struct, so a copy taken from a collection does not change the stored entry.
	/// </summary>
	internal struct PropertyMetadata
	{
		public MemberInfo Info;
		public bool       IsField;
		public Type       Type;
	}
}

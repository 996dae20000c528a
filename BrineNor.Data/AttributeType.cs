#region Namespaces

using System;

#endregion

namespace BrineNor.Data
{
	#region Enum

	/// <summary>
	/// The category of the attribute.
	/// </summary>
	public enum AttributeType
	{
		/// <summary>
		/// The category selects which group of named values an entity call reads or writes.
		/// </summary>
		Configuration,
		Attribute,
		Text,
		InputMap
	}

	#endregion
}

using System;

namespace ModuleShared
{
	/// <summary>
	/// Do not serialise a setting to XML if it's values are empty (e.g. a string is empty, or numerically zero).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class NoWriteIfEmptyAttribute : Attribute { }

	/// <summary>
	/// Do not serialise a setting to XML if it's values are false.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class NoWriteIfFalseAttribute : Attribute { }

	/// <summary>
	/// Do not serialise a setting to XML if it's values are zero.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class NoWriteIfZeroAttribute : Attribute { }

	/// <summary>
	/// Ignore a setting from serialisation, search and the extranet. The setting cannot be saved.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class IgnoreSettingAttribute : Attribute { }

	/// <summary>
	/// Always write an enum to XML as text values instead of integers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum)]
	public sealed class WriteAsStringAttribute : Attribute { }

	/// <summary>
	/// This setting requires a restart of that application to be fully applied.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RestartRequiredAttribute : Attribute { }

}

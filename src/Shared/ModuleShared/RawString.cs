/*
 * Holds text that is already localized. The implicit conversions from a string or a
 * FormattableString translate it through LogLocalization for the current session's locale.
 */
using System;

namespace ModuleShared
{
	public class RawString
	{
		public string Value { get; }

		private RawString(string str)
		{
			Value = str;
		}

		public static implicit operator RawString(string str)
		{
			return new RawString(LogLocalization.LocaliseString(str));
		}

		public static implicit operator RawString(FormattableString formattable)
		{
			return new RawString(LogLocalization.LocaliseFormattable(formattable));
		}

		public override string ToString()
		{
			return Value;
		}
	}
}

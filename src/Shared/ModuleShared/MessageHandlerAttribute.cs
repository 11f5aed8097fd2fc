/*
 * Marks methods, possibly several times each, with a regex and a priority. The pattern is compiled
 * when the attribute is built, so a bad pattern throws at that point.
 */
using System;
using System.Text.RegularExpressions;

namespace ModuleShared
{
	[System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = true)]
	public sealed class MessageHandlerAttribute : Attribute
	{
		public Regex Expression { get; private set; }
		public int Priority { get; private set; }

		public MessageHandlerAttribute(string Regex, int Priority = 0, RegexOptions Options = RegexOptions.Compiled)
		{
			this.Expression = new Regex(Regex, Options);
			this.Priority = Priority;
		}
	}
}

/*
 * Marks a class with names to suppress, kept as a list in the order of the constructor arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleShared
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SuppressPluginsAttribute : Attribute
	{
		public List<string> ToSuppress { get; private set; }

		public SuppressPluginsAttribute(params string[] ToSuppress)
		{
			this.ToSuppress = ToSuppress.ToList();
		}
	}
}

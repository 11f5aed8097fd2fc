/*
 * Marks a class with the names it depends on, kept as a list in argument order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleShared
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AMPDependencyAttribute : Attribute
	{
		public List<string> DependsOn { get; private set; }

		public AMPDependencyAttribute(params string[] DependsOn)
		{
			this.DependsOn = DependsOn.ToList();
		}
	}
}

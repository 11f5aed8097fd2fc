/*
 * An attribute for classes that stores the dependency name strings exactly as they were passed in.
 */
using System;

namespace ModuleShared
{
	[System.AttributeUsage(System.AttributeTargets.Class)]
	internal sealed class LinuxDependencyAttribute : System.Attribute
	{
		public readonly string[] Dependencies;

		public LinuxDependencyAttribute(params string[] Dependencies)
		{
			this.Dependencies = Dependencies;
		}
	}
}

using System;

namespace ModuleShared
{
	public interface IWebSession
	{
		string PreferredLocale { get; }
		Guid UserId { get; }
		string LastInvokedMethod { get; }
	}
}

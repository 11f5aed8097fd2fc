using Xunit;

namespace ModuleShared.Tests
{
    // Tests that swap the process's console or change its log locale run alone, after the others.
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection
    {
    }
}

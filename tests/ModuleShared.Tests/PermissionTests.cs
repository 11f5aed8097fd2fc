using System.Collections.Generic;
using Xunit;

namespace FileManagerPlugin
{
    public enum FileManagerPermissions { Upload }
}

namespace ModuleShared.Tests
{
    public class PermissionTests
    {
        [Fact]
        public void PermissionStatesFollowTheMostSpecificNode()
        {
            Assert.Equal("FileManager.FileManager.Upload", RequiresPermissions.EnumToNode(FileManagerPlugin.FileManagerPermissions.Upload));
            Assert.True(RequiresPermissions.CalculatePermissionState(FileManagerPlugin.FileManagerPermissions.Upload, new[] { "FileManager.FileManager.Upload" }));

            Assert.False(RequiresPermissions.CalculatePermissionState("Core.Users.Edit", new[] { "Core.*", "-Core.Users.Edit" }));
            Assert.Null(RequiresPermissions.CalculatePermissionState("Core.Users.Edit", new[] { "Core.Files.*" }));
            Assert.True(RequiresPermissions.CalculatePermissionState("Core.Users.Edit", new[] { "Core.Users.*" }));

            List<string> permissions = new List<string> { "Core.*", "Core.Users.E*", "-Core.Users.Edit", "Core.Files.Read" };
            RequiresPermissions.ReducePermissions(permissions);
            Assert.Equal(new[] { "Core.*", "-Core.Users.Edit", "Core.Files.Read" }, permissions);
        }

        [Fact]
        public void WildcardsMatchAsDocumented()
        {
            Assert.Matches(Wildcard.ToRegex("Hello?"), "Hello1");
            Assert.DoesNotMatch(Wildcard.ToRegex("Hello?"), "Hello");
            Assert.Matches(Wildcard.ToRegex("Hell*"), "Hello World!!");
            // The doc comment gives false here, but '*' is "any text" by its own parameter doc, and "o W" is that.
            Assert.Matches(Wildcard.ToRegex("Hell*orld"), "Hello World");
            Assert.DoesNotMatch(Wildcard.ToRegex("Hell*"), "Hell");
            Assert.Matches(Wildcard.ToRegex("Hell*", true), "Hell");
            Assert.DoesNotMatch(Wildcard.ToRegex(@"Hell\*"), "Hello");
            Assert.Matches(Wildcard.ToRegex(@"Hell\*"), "Hell*");
        }

        [Fact]
        public void PermissionsTreeNamesNodesByTheirPath()
        {
            PermissionsTreeNode root = new PermissionsTreeNode { Name = "Core" };
            PermissionsTreeNode users = new PermissionsTreeNode { Name = "Users" };
            PermissionsTreeNode edit = new PermissionsTreeNode { Name = "Edit" };
            root.Add(users);
            users.Add(edit);
            root.UpdateHeirarchy();

            Assert.Equal("Core.Users.Edit", edit.Node);
            Assert.Same(users, root["Users"]);
            Assert.True(root.ContainsNode("Users"));
            Assert.True(root.Remove("Users"));
            Assert.False(root.ContainsNode("Users"));
            Assert.False(root.Remove("Users"));
        }

        class SampleWebMethods : WebMethodsBase
        {
            public int Add(int a, int b) => a + b;
        }

        [Fact]
        public void WebMethodsInvokeDeclaredMethodsByName()
        {
            SampleWebMethods methods = new SampleWebMethods();
            Assert.Equal(5, methods.InvokeMethod("Add", 2, 3));
            Assert.Null(methods.InvokeMethod("Subtract", 2, 3));
            Assert.Null(methods.InvokeMethod("UpdateFeatures", new object[] { null }));
        }
    }
}

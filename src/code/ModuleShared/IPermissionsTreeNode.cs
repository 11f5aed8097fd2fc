/*
 * Named node in a permissions tree, with a settable parent link.
 */
namespace ModuleShared
{
    public interface IPermissionsTreeNode
    {
        string Name { get; }
        IPermissionsTreeNode Parent { get; set; }
        void UpdateHeirarchy();
    }
}

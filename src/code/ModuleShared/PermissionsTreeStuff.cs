/*
 * Tree of named permission nodes in which a node's Node path joins the non-blank Names from the
 * root down with dots, e.g. root "" → "Files" → "Upload" gives "Files.Upload". Parent is left out
 * of JSON, so after deserializing, UpdateHeirarchy must run on the root before Node is read;
 * otherwise the path holds only the node's own name. The path is cached on first read and is not
 * recomputed if the node is moved later.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ModuleShared
{
    public class PermissionsTreeNode : IPermissionsTreeNode
    {
        public string Name { get; set; }
        public string DisplayName
        {
            // When no display name is set, falls back to the spaced form of Name, e.g.
            // "ManageUsers" becomes "Manage Users".
            get => !string.IsNullOrWhiteSpace(_DisplayName)
                ? _DisplayName
                : StringExtensions.DeCamelCase(Name);
            set => _DisplayName = value;
        }
        public string Description { get; set; }

        [JsonIgnore]
        public IPermissionsTreeNode Parent { get; set; }

        public IList<IPermissionsTreeNode> Children { get; set; }

        public IPermissionsTreeNode this[string key]
        {
            get => Children.FirstOrDefault(c => c.Name == key);
            set
            {
                // Setting a key that already names a child is ignored rather than replacing that
                // child.
                if (!Children.Any(c => c.Name == key))
                    Children.Add(value);
            }
        }

        public override string ToString()
        {
            return $"{DisplayName} : {Name} ({Children.Count})";
        }

        private string GetFullNodeName()
        {
            IPermissionsTreeNode target = this;
            List<string> names = new List<string>();
            do
            {
                names.Insert(0, target.Name);
                target = target.Parent;
            } while (target != null);

            return string.Join(".", names.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        public string Node { get { return _Node ?? (_Node = GetFullNodeName()); } set { _Node = value; } }

        private string _DisplayName;
        private string _Node;

        public bool ContainsNode(string node)
        {
            return  Children.Any(c => c.Name == node);
        }

        public PermissionsTreeNode()
        {
            Children = new List<IPermissionsTreeNode>();
        }

        public void UpdateHeirarchy()
        {
            lock (Children)
            {
                foreach (var child in Children)
                {
                    child.Parent = this;
                    child.UpdateHeirarchy();
                }
            }
        }

        public void Add(PermissionsTreeNode value)
        {
            // Contains compares node objects, so a different instance with the same Name is still
            // added; Remove, by contrast, matches by Name.
            if (!Children.Contains(value))
                Children.Add(value);
        }

        public bool Remove(string node)
        {
            var n = this[node];
            if (n != null)
            {
                Children.Remove(n);
                return true;
            }

            return false;
        }
    }
}

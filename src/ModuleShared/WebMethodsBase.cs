/*
 * Supplies a reflection-based base for classes of web-callable methods, the attributes and
 * response wrappers those methods use, and the permission-node matching that decides access.
 * InvokeMethod finds a method by exact name among the public instance methods declared on the
 * concrete subclass, invokes it, and returns null when none is found. RequiresPermissions turns
 * permission enums into dotted node strings and resolves a node against a user's grants and
 * '-'-prefixed removals by wildcard matching; the most specific matching entry wins.
 * OptionalPermissions reuses the same enum-to-node conversion.
 */
using m.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GSMyAdmin.Authentication;

namespace ModuleShared
{
    public abstract class WebMethodsBase
    {
        
        public IApplicationWrapper Application { get; set; }

        /// <summary>
        /// Returns null both when no method matches and when the method returns void. An argument
        /// count or type mismatch makes MethodInfo.Invoke throw.
        /// </summary>
        public object InvokeMethod(string methodName, params object[] args)
        {
            var method = this.FindMethod(methodName);
            return method?.Invoke(this, args);
        }
        public MethodInfo FindMethod(string methodName)
        {
            // DeclaredOnly limits the search to the concrete subclass, so inherited methods,
            // including WebMethodsBase's own, are not found. An overloaded name makes GetMethod
            // throw AmbiguousMatchException.
            return GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
        }
        public virtual MethodInfo UnknownMethodCall(string MethodName) { return null; }
        public virtual void UpdateFeatures(IFeatureManager features)
        {
            
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ParameterDescription: Attribute
    {
        public string Description { get; private set; }
        public ParameterDescription(string Description)
        {
            this.Description = Description;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JSONMethod : Attribute
    {
        public string Description { get; private set; }
        public string Returns { get; private set; }

        /// <summary>
        /// Writing [JSONMethod] with no arguments picks this constructor over the one with
        /// all-optional parameters, which leaves Description and Returns null rather than empty.
        /// </summary>
        public JSONMethod()
        {
        }

        public JSONMethod(string Description = "", string Returns = "")
        {
            this.Description = Description;
            this.Returns = Returns;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class UserAction : Attribute
    {
        public string Name { get; private set; }
        public UserAction(string Name)
        {
            this.Name = Name;
        }
    }

    public class HTTPRawResponse
    {
        public System.IO.Stream Data { get; private set; }
        public string ContentType { get; private set; }
        /// <summary>
        /// MemoryStream wraps the given array rather than a copy, and its position starts at 0.
        /// </summary>
        public HTTPRawResponse(byte[] data, string ContentType)
        {
            Data = new System.IO.MemoryStream(data);
            this.ContentType = ContentType;
        }
        /// <summary>
        /// The stream is stored as given; nothing here disposes it.
        /// </summary>
        public HTTPRawResponse(System.IO.Stream data, string ContentType)
        {
            Data = data;
            this.ContentType = ContentType;
        }
    }

    public class JSONRawResponse
    {
        public string JSON { get; private set; }
        public JSONRawResponse(string JSONString)
        {
            JSON = JSONString;
        }
        /// <summary>
        /// Serializes immediately with default Json.NET settings. A string argument binds to the
        /// string constructor instead, so it is stored as-is and never re-encoded.
        /// </summary>
        public JSONRawResponse(object FromObject)
        {
            JSON = Newtonsoft.Json.JsonConvert.SerializeObject(FromObject);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NoLoginRequired : Attribute
    {
        public bool HideFromAPI { get; private set; }
        public NoLoginRequired(bool HideFromAPI = false)
        {
            this.HideFromAPI = HideFromAPI;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RequiresPermissions : Attribute, IPermissionsAttribute
    {
        public IEnumerable<Type> EnumTypes { get; private set; }
        public IEnumerable<string> Nodes { get; private set; }
        /// <summary>
        /// Only Enum arguments are kept; OfType drops any strings mixed in. EnumTypes and Nodes are
        /// deferred LINQ queries, re-run each time they are enumerated.
        /// </summary>
        public RequiresPermissions(params object[] Permissions)
        {
            var enums = Permissions.OfType<Enum>();
            EnumTypes = enums.Select(p => p.GetType());
            Nodes = EnumsToNode(enums);
        }
        /// <summary>
        /// Strings are used as nodes unchanged, and EnumTypes is left empty.
        /// </summary>
        public RequiresPermissions(params string[] Permissions)
        {
            EnumTypes = new List<Type>();
            Nodes = Permissions;
        }

        public static string EnumToNode(Enum Permission)
        {
            var type = Permission.GetType();
            // The namespace must not be null, or Replace throws. For an enum SettingsPermissions
            // in namespace GSMyAdmin.WebServer with member Edit, the namespace becomes "Core" and
            // the type becomes "Settings", giving "Core.Settings.Edit". The pattern Module|Plugin
            // is then replaced with empty text.
            var namespaceStr = type.Namespace.Replace("GSMyAdmin.WebServer", "Core").RegexReplace("Module|Plugin", "");
            var permission = Permission.ToString();
            var permissionSet = type.Name.Replace("Permissions", "");
            return namespaceStr + "." + permissionSet + "." + permission;
        }

        public static IEnumerable<string> EnumsToNode(IEnumerable<Enum> Enums)
        {
            return Enums.Select(EnumToNode);
        }

        /// <summary>
        /// Works out the calculated permission state for a single permission
        /// </summary>
        /// <param name="Node">The permission node to check</param>
        /// <param name="Nodes">The list of permissions the user has</param>
        /// <returns>true for allow, false forr deny, or null for no permission</returns>
        public static bool? CalculatePermissionState(Enum Node, IEnumerable<string> Nodes)
        {
            return CalculatePermissionState(EnumToNode(Node), Nodes);
        }
        /// <summary>
        /// Counts dots minus stars plus one. "Core.Settings.Edit" scores 2-0+1 = 3,
        /// "Core.Settings.*" scores 2-1+1 = 2 and "*" scores 0. A leading '-' does not change the
        /// score.
        /// </summary>
        private static int PermissionSpecicifity(string Permission)
        {
            return Permission.Count(c => c == '.') - Permission.Count(c => c == '*') + 1;
        }
        /// <summary>
        /// Edits the list in place: for each removal, it deletes every grant that does not end in
        /// ".*", is less specific than the removal and whose wildcard matches it. The removal
        /// entries themselves stay. For example, "-Core.Settings.Edit" (score 3) deletes
        /// "Core.*.Edit" (score 2) but keeps "Core.*".
        /// </summary>
        public static void ReducePermissions(IList<string> Permissions)
        {
            var removers = Permissions.Where(p => p.StartsWith("-")).Select(p=>p.Substring(1)).ToList();
            var sample = Permissions.Where(p => !p.StartsWith("-"));
            removers.ForEach(r =>
            {
                // ToList snapshots the matches before Remove runs. Because sample is lazy, each
                // later removal sees the list after earlier deletions. A '*' must match at least
                // one character, since ToRegex defaults starMatchesEmpty to false.
                sample.Where(p => !p.EndsWith(".*") && PermissionSpecicifity(p) < PermissionSpecicifity(r) && Wildcard.ToRegex(p).IsMatch(r)).ToList().ForEach(tr =>
                {
                    Permissions.Remove(tr);
                });
            });
        }

        /// <summary>
        /// Works out the calculated permission state for a single permission
        /// </summary>
        /// <param name="Node">The permission node to check</param>
        /// <param name="Nodes">The list of permissions the user has</param>
        /// <returns>true for allow, false for deny, or null for no permission</returns>
        public static bool? CalculatePermissionState(string Node, IEnumerable<string> Nodes)
        {
            // Null entries are skipped, so an empty list or an all-null list returns null.
            bool? currentResult = null;
            int currentSpecificity = int.MinValue;
            foreach(var _p in Nodes.ToList()) // this foreach just clones the list to prevent the iterator being angry that a queued permission removal was executed mid-loop
            {
                if (_p != null)
                {
                    var permission = _p;
                    var permissionSpecificity = PermissionSpecicifity(permission);
                    var isRemoval = false;
                    if (permission.StartsWith("-"))
                    {
                        // this is a removal, graduate to using the regex and store the state for later
                        permission = permission.Substring(1);
                        isRemoval = true;
                    }
                    if(Wildcard.ToRegex(permission).IsMatch(Node))
                    {
                        // A removal wins ties (>=), while a grant needs strictly higher
                        // specificity, so a tie denies whatever the order. With ["Core.*",
                        // "-Core.Settings.*"], node "Core.Settings.Edit" first gets true at score
                        // 1, then false at score 2; adding "Core.Settings.Edit" (score 3) turns it
                        // back to true.
                        if(isRemoval && permissionSpecificity >= currentSpecificity)
                        {
                            currentSpecificity = permissionSpecificity;
                            currentResult = false;
                        }
                        else if (permissionSpecificity > currentSpecificity)
                        {
                            currentSpecificity = permissionSpecificity;
                            currentResult = true;
                        }
                    }
                }
            }
            return currentResult;
        }
    }

    /// <summary>
    /// Converts nodes exactly as RequiresPermissions does, but can only be placed on methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OptionalPermissions : Attribute, IPermissionsAttribute
    {
        public IEnumerable<Type> EnumTypes { get; private set; }
        public IEnumerable<string> Nodes { get; private set; }
        public OptionalPermissions(params object[] Permissions)
        {
            var enums = Permissions.OfType<Enum>();
            EnumTypes = enums.Select(p => p.GetType());
            Nodes = RequiresPermissions.EnumsToNode(enums);
        }
        public OptionalPermissions(params string[] Permissions)
        {
            EnumTypes = new List<Type>();
            Nodes = Permissions;
        }
    }
}

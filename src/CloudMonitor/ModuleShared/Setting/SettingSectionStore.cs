using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ModuleShared
{
	using Newtonsoft.Json;
    using System.Reflection;
    using System.Xml.Serialization;

    /// <summary>
    /// Event args for a setting-modified event.
    /// </summary>
    public class SettingModifiedEventArgs : EventArgs
	{
		/// <summary>
		/// The name of the settings store node that indicates exactly what setting was modified and in what module.
		/// </summary>
		public String NodeName { get; private set; }

		/// <summary>
		/// The name of the setting that was modified.
		/// </summary>
		public String SettingName { get; private set; }

		/// <summary>
		/// The new value of the setting that was modified.
		/// </summary>
		public Object NewValue { get; private set; }

		/// <summary>
		/// Attribute information about the modified setting.
		/// </summary>
		public WebSettingAttribute SettingInfo { get; private set; }

		public SettingModifiedEventArgs(String NodeName, String SettingName, Object NewValue, WebSettingAttribute SettingInfo = null)
        {
            this.NodeName = NodeName;
            this.SettingName = SettingName;
            this.NewValue = NewValue;
            this.SettingInfo = SettingInfo;
        }

        /// <summary>
        /// Builds the args from a lambda such as () =&gt; section.Port, reading the field's name,
        /// attribute and current value.
        /// </summary>
        public SettingModifiedEventArgs(System.Linq.Expressions.Expression<Func<Object>> expr)
        {
            System.Linq.Expressions.MemberExpression memberExpression;

            // A value-type field is boxed to Object, so the body is a Convert node around the
            // member access. Unwrap it, otherwise take the body as the member access itself.
            memberExpression = (expr.Body as System.Linq.Expressions.UnaryExpression)?.Operand as System.Linq.Expressions.MemberExpression ?? expr.Body as System.Linq.Expressions.MemberExpression;

            // Anything but a field access leaves every property null and never evaluates the
            // lambda.
            if (memberExpression == null)
                return;

            FieldInfo field = memberExpression.Member as FieldInfo;

            if (field == null)
                return;

            // Same format as SettingStore.GetSettingNodeName: full namespace, declaring type,
            // field, e.g. A.B.ServerSection.Port.
            NodeName = field.DeclaringType.Namespace + "." + field.DeclaringType.Name + "." + field.Name;
            SettingName = field.Name;
            SettingInfo = field.GetCustomAttribute<WebSettingAttribute>();
            // Compiles and runs the lambda, so NewValue is the value at construction time.
            NewValue = expr.Compile()();
        }
    }

    /// <summary>
    /// Stores settings that are securable and related.
    /// </summary>
    public abstract class SettingSectionStore
	{
		private Dictionary<String, FieldInfo> SettingsListCache;

		[JsonIgnore, XmlIgnore]
		public Dictionary<String, FieldInfo> Settings
		{
			get
			{
				// Built once, on first access, from every public field, tagged or not.
				if (SettingsListCache == null)
					SettingsListCache = GetType().GetFields().ToDictionary(f => f.Name, f => f);

				return SettingsListCache;
			}
		}

		[JsonIgnore, XmlIgnore]
		public Dictionary<String, Object> SettingValues
		{
			get
			{
				// Rebuilt on every access; IgnoreSetting fields are left out.
				return GetType().GetFields().Where(f => f.GetCustomAttribute<IgnoreSettingAttribute>() == null).ToDictionary(f => f.Name, f =>
					{
                        if (f.FieldType.GetCustomAttribute<WriteAsStringAttribute>() != null)
                            return f.GetValue(this).ToString();

                        // Unboxing to int requires an int-backed enum; other enum types throw
                        // InvalidCastException.
                        return f.FieldType.IsEnum ? (int)f.GetValue(this) : f.GetValue(this);
					});
			}
		}

		[JsonIgnore, XmlIgnore]
		public FieldInfo this[String SettingName]
		{
			get
			{
				return Settings.ValueOrDefault(SettingName, null);
			}
		}

		/// <summary>
		/// Gets whether the settings store contains a given setting.
		/// </summary>
		public Boolean ContainsSetting(String SettingName)
		{
			return Settings.ContainsKey(SettingName);
		}

		public void NotifySettingModified(Object sender, SettingModifiedEventArgs e)
		{
			SettingModified.InvokeSafe(sender, e);
		}

		public Dictionary<String, FieldInfo> GetFieldsFromTags(Boolean withTagsOnly = false)
		{
			Dictionary<String, FieldInfo> taggedFields = new Dictionary<string, FieldInfo>();

			foreach (FieldInfo f in GetType().GetFields())
			{
				WebSettingAttribute info = f.GetCustomAttribute<WebSettingAttribute>();

				if (info == null)
					continue;

				if (withTagsOnly && String.IsNullOrWhiteSpace(info.Tag))
					continue;

				// A blank Tag falls back to the field name, so a tag equal to another field's name
				// also collides. Any collision throws.
				String tag = String.IsNullOrEmpty(info.Tag) ? f.Name : info.Tag;

				if (taggedFields.ContainsKey(tag))
					throw new InvalidOperationException("Duplicate tag from WebSetting attribute '" + tag + "' seen on " + f.Name + " in " + f.DeclaringType.Name);

				taggedFields.Add(tag, f);
			}

			return taggedFields;
		}

		/// <param name="OnlyReturnTrueBools">If true, only return boolean values that are true.</param>
		/// <param name="DropEnumsToStringsIfTagged">
		/// If true, write enum values as string instead of enums if they are tagged with [WriteAsString].
		/// </param>
		public Dictionary<String, Object> GetTaggedValues(Boolean OnlyReturnTrueBools = false, Boolean DropEnumsToStringsIfTagged = false)
		{
			Dictionary<String, Object> @out = new Dictionary<string, object>();

			// Only fields with a non-blank Tag come back, so info.Tag is a usable key.
			foreach (KeyValuePair<String, FieldInfo> kvp in GetFieldsFromTags(true))
			{
				FieldInfo f = kvp.Value;
				WebSettingAttribute info = f.GetCustomAttribute<WebSettingAttribute>();

				if (info == null)
					continue;

				object v = kvp.Value.GetValue(this);

				if (v == null)
					continue;

				if ((v is Boolean) && OnlyReturnTrueBools && !((Boolean)v))
					continue;

				// The WriteAsString check comes first; otherwise any enum goes out as int.
				if (DropEnumsToStringsIfTagged && v.GetType().GetCustomAttribute<WriteAsStringAttribute>() != null)
					v = v.ToString();
				else if (v is Enum)
					v = (int)v;

				if (@out.ContainsKey(info.Tag))
					throw new InvalidOperationException("Duplicate tag from WebSetting attribute '" + info.Tag + "' seen on " + f.Name + " in " + f.DeclaringType.Name);

				@out.Add(info.Tag, v);
			}

			return @out;
		}

		public event EventHandler<SettingModifiedEventArgs> SettingModified;
	}
}

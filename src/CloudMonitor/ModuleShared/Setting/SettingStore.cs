using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleShared
{
	using System.ComponentModel;
    using System.Reflection;
    using System.Xml.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    /// <para>Stores settings for the local server.</para>
    /// <para>Since settings contain parameters for server provisioning, settings involved with local launch should not be serialised into the database.</para>
    /// </summary>
    public abstract class SettingStore
	{
		[JsonIgnore, XmlIgnore]
		public Dictionary<String, SettingSectionStore> Sections
		{
			get
			{
				// Only fields whose type derives directly from SettingSectionStore count; a
				// section deriving from another section class is skipped. The dictionary is
				// rebuilt on every access.
				return GetType().GetFields().Where(f => f.FieldType.BaseType == typeof(SettingSectionStore)).ToDictionary(
					p => p.Name, p => p.GetValue<SettingSectionStore>(this)
				);
			}
		}

		/// <summary>
		/// Gets the metadata used for server provisioning from the specific settings store.
		/// </summary>
		public static IEnumerable<ProvisionSettingInfo> GetProvisioningSpec(Type SettingStoreType)
		{
			return
            (
				from section in SettingStoreType.GetFields().Where(f => f.FieldType.BaseType == typeof(SettingSectionStore))
				from setting in section.FieldType.GetFields().Where(setting => setting.GetCustomAttribute<ProvisionSettingAttribute>() != null)
				let base_namespace = SettingStoreType.Namespace.Split('.')[0]
				let settingAttribute = setting.GetCustomAttribute<ProvisionSettingAttribute>()
				let relationalAttribute = setting.GetCustomAttribute<RelatedSettingAttribute>()
				let related = relationalAttribute == null ? null : base_namespace + "." + section.Name + "." + relationalAttribute.RelatedSettingName
				select new ProvisionSettingInfo()
				{
					Node = base_namespace + "." + section.Name + "." + setting.Name,
					Type = settingAttribute.CustomFieldType ?? setting.FieldType.GetFriendlyTypeName(false),
					Description = settingAttribute.Description,
					DefaultValue = settingAttribute.DefaultValue,
					ValueRange = setting.GetCustomAttribute<ReservedPortRangeAttribute>()?.Range ?? 1,
					CustomFieldType = settingAttribute.CustomFieldType,
					RelatedSetting = related,
					EndpointFormat = settingAttribute.EndpointFormat,
					EndpointName = settingAttribute.EndpointName,
					IsObsoleted = setting.GetCustomAttribute<ObsoleteAttribute>() != null
				}
			).OrderBy(s => s.Description);
		}

		/// <summary>
		/// Retrieves everything from all sections that is tagged.
		/// </summary>
		/// <param name="OnlyReturnTrueBools">If true, only return boolean values that are true.</param>
		/// <param name="DropEnumsToStringsIfTagged">
		/// If true, write enum values as string instead of enums if they are tagged with [WriteAsString].
		/// </param>
		public Dictionary<String, Object> GetAllTaggedValues(Boolean OnlyReturnTrueBools = false, Boolean DropEnumsToStringsIfTagged = false)
		{
			// Tags must also be unique across sections; ToDictionary throws ArgumentException on a
			// repeat.
			return Sections.SelectMany(s => s.Value.GetTaggedValues(OnlyReturnTrueBools, DropEnumsToStringsIfTagged)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
		}

		/// <summary>
		/// Gets whether the settings store contains a given section.
		/// </summary>
		public Boolean ContainsSection(String SectionName)
		{
			return Sections.ContainsKey(SectionName);
		}


		/// <param name="SectionName">The name of the section to get.</param>
		/// <returns>Returns the section if it exists, else returns null.</returns>
		[JsonIgnore, XmlIgnore]
		public SettingSectionStore this[String SectionName]
		{
			get
			{
				return Sections.ValueOrDefault(SectionName, null);
			}
		}

		/// <summary>
		/// Resets the settings to default values.
		/// </summary>
		public void Reset()
		{
			foreach (FieldInfo f in GetType().GetFields().Where(f => f.FieldType.BaseType == typeof(SettingSectionStore)))
			{
				// Needs a public parameterless constructor. Each section is replaced by a new
				// object, so references to the old sections keep their old values. SettingModified
				// is not raised.
				Object defaultSection = Activator.CreateInstance(f.FieldType);

				f.SetValue(this, defaultSection);
			}
		}

		private String _ModuleName = null;

		[JsonIgnore, XmlIgnore]
		public String ModuleName
		{
			get
			{
				if (_ModuleName == null)
				    _ModuleName = GetType().Namespace.Split('.')[0].Replace("GSMyAdmin", "Core");

			    return _ModuleName;
			}
		}

		public void NotifySettingModified(Object sender, SettingModifiedEventArgs e)
		{
			SettingModified.InvokeSafe(sender, e);
		}

        public event EventHandler<SettingModifiedEventArgs> SettingModified;

		/// <summary>Gets the full name and section of a given lambda expression. </summary>
		public static String GetSettingNodeName(System.Linq.Expressions.Expression<Func<Object>> expr)
		{
			System.Linq.Expressions.MemberExpression memberExpression;

            // Same Convert unwrapping as SettingModifiedEventArgs; anything but a field access
            // returns null.
            memberExpression = (expr.Body as System.Linq.Expressions.UnaryExpression)?.Operand as System.Linq.Expressions.MemberExpression ?? expr.Body as System.Linq.Expressions.MemberExpression;

            if (memberExpression == null)
                return null;

            FieldInfo field = memberExpression.Member as FieldInfo;

            if (field == null)
                return null;

            return field.DeclaringType.Namespace + "." + field.DeclaringType.Name + "." + field.Name;
		}
	}
}

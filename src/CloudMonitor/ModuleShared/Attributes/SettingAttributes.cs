using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ModuleShared
{
	/// <summary>
	/// This setting is related to an associated setting. The setting should be displayed on the same line as its
	/// related setting.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RelatedSettingAttribute : Attribute
	{
		/// <summary>
		/// Only the bare field name is stored. GetProvisioningSpec prefixes it with the first
		/// namespace segment and this setting's section, so the related setting must sit in the
		/// same section.
		/// </summary>
		public RelatedSettingAttribute(String RelatedSettingName)
        {
            this.RelatedSettingName = RelatedSettingName;
        }

		/// <summary>
		/// Name of the setting that this setting is related to.
		/// </summary>
        public String RelatedSettingName { get; }
	}

	/// <summary>
	/// A delegate method that returns a collection of strings of possible values for this setting.
	/// If omitted, for collections the items in the collection being edited are used, and for all other types a text
	/// box is used for editing.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class StringSelectionSourceAttribute : Attribute
	{		
		/// <summary>
		/// These are resolved by name only when GetSelectionItems runs, so a misspelt method name
		/// surfaces then, not when the attribute is applied.
		/// </summary>
		private readonly Type delegateType;
		private readonly String delegateName;		

		/// <summary>
		/// Whether the string selection source retrieves it's results asynchronously. Prevents the auto-generated client
		/// from generating a score when it retrieves the value.
		/// </summary>
		public bool Deferred { get; }

		/// <summary>
		/// Whether the value that is being edited must be in the list of possible values provided. Not used if Deferred == true.
		/// If omitted, the edit box will just autocomplete with the given options as free text.
		/// If this is false, a select box will be used.
		/// </summary>
		public bool MustValidate { get; }

		/// <summary>
		/// Builds the choice list by calling a static method on delegateType with (context, app).
		/// For list-returning methods each string is both key and value.
		/// </summary>
		public IDictionary<String, String> GetSelectionItems(Object context, IApplicationWrapper app)
		{
            // With no source type there are no choices: the result is an empty dictionary, not
            // null.
            if (delegateType == null)
                return Enumerable.Empty<String>().ToDictionary(f => f, f => f);

            // Only static methods are looked up, public or not. An instance method of that name is
            // not found and leads to the ArgumentException below. Several overloads with that name
            // make GetMethod throw AmbiguousMatchException.
            var method = delegateType.GetMethod(delegateName, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
			if (method == null)
				throw new ArgumentException("No such method '" + delegateType.Name + "." + delegateName + "'");

			// The return type must be exactly one of these three. A method returning, say,
			// String[] or Dictionary<String, String> falls through to the final exception.
			if (method.ReturnType == typeof(IEnumerable<String>))
			{
				try
				{
					// The target is null because the method is static. The catch also wraps
					// exceptions thrown by the method itself and by ToDictionary. One example is a
					// string returned twice, since each string is used as a key.
					return method.CreateDelegate<EnumerableSelectionSource>(null).Invoke(context, app).ToDictionary(o => o, o => o);
				}
				catch (Exception ex)
				{
					throw new ArgumentException("Couldn't create a delegate for " + method.DeclaringType + "." + method.Name + " - " + ex.Message, ex);
				}							
			}
			else if (method.ReturnType == typeof(List<String>))
			{
				try
				{
					// A method declared as List<String> needs its own branch because the
					// exact-type test above does not match it.
					return method.CreateDelegate<ListSelectionSource>(null).Invoke(context, app).ToDictionary(o => o, o => o);
				}
				catch (Exception ex)
				{
					throw new ArgumentException("Couldn't create a delegate for " + method.DeclaringType + "." + method.Name + " - " + ex.Message, ex);
				}
			}
			else if (method.ReturnType == typeof(IDictionary<String, String>))
			{
				try
				{
					// The dictionary is returned as the method built it, with no copying or key
					// checks.
					return method.CreateDelegate<DictionarySelectionSource>(null).Invoke(context, app);
				}
				catch (Exception ex)
				{
					throw new ArgumentException("Couldn't create a delegate for " + method.DeclaringType + "." + method.Name + " - " + ex.Message, ex);
				}
			}
			else
			{
				throw new ArgumentException("Delegate type does not return a IEnumerable<string>/IDictionary<string,string> or a type that can be assigned from it.");
			}
		}

		/// <param name="delegateType">The type of the delegate - e.g. typeof(SomeType).</param> 
		/// <param name="delegateName">The name of the delegate to use.</param> 
		/// <param name="deferred">Whether the delegate is asynchronous - if it's pulling from an external source, this should almost always be true if you want any kind of responsiveness.</param> 
		/// <param name="mustValidate">
		/// Whether the value can be anything or has to be in the list returned from the delegate.
		/// </param> 
		public StringSelectionSourceAttribute(Type delegateType, String delegateName, Boolean deferred = false, Boolean mustValidate = false)
        {
			// Deferred and MustValidate are only stored. Neither delegateType nor delegateName is
			// checked here.
			this.delegateType = delegateType;
			this.delegateName = delegateName;
			this.Deferred = deferred;
			this.MustValidate = mustValidate;
        }
    }

	/// <summary>
	/// Used to show additional information about dictionary to the user when configuring a dictionary - specifically,
	/// the type of keys and values. 
	/// </summary>
	public class DictionaryExtendedInfoAttribute : Attribute
	{
		/// <summary>
		/// There is no AttributeUsage, so this may go on any target, once per target. The setters
		/// are public, so named arguments can override the constructor values.
		/// </summary>
		public String KeyName { get; set; }
		public String ValueName { get; set; }
		public String KeyPlaceholder { get; set; }
		public String ValuePlaceholder { get; set; }
		public Boolean ReadOnlyKeys { get; set; }

		/// <param name="KeyName"> The name of the key.</param> 
		/// <param name="ValueName"> The name of the value.</param> 
		/// <param name="KeyPlaceholder"> The placeholder to display in the dialog when adding a key.</param> 
		/// <param name="ValuePlaceholder"> The placeholder to display in the dialog when adding a value.</param> 
		/// <param name="ReadOnlyKeys"> Whether the keys are editable or are read only.</param> 
		public DictionaryExtendedInfoAttribute(String keyName, String valueName, String keyPlaceholder = "", String valuePlaceholder = "", Boolean readOnlyKeys = false)
        {
			KeyName = keyName;
			ValueName = valueName;
			KeyPlaceholder = keyPlaceholder;
			ValuePlaceholder = valuePlaceholder;
			ReadOnlyKeys = readOnlyKeys;
        }
    }

	/// <summary>
	/// Attribute for setting that controls configurability by the user during provisioning and in the control panel.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class WebSettingAttribute : Attribute
	{
		/// <summary>
		/// Whether or not the setting will be shown in the settings form.
		/// </summary>
		public Boolean ReadOnly { get; private set; }

		/// <summary>
		/// A nicer name for the setting - for example "IP address" instead of "IPAddress"
		/// </summary>
		public String Name { get; private set; }

		/// <summary>
		/// A description of the setting that is shown when you hover over the setting name.
		/// </summary>
		public String Description { get; private set; }

		/// <summary>
		/// An arbitrary tag set by the constructor arguments. 
		/// 
		/// You can use this to also include a setting value in a GetInformation response for a module which
		/// allows the monitoring aspects of the gameserver manager access to it's settings.
		/// 
		/// E.g. you could nudge people towards configuring necessary network ports by including a boolean 
		/// setting in GetInformation.
		/// </summary>
		public String Tag { get; private set; }

		/// <summary>
		/// Overrides the auto-generated setting control on the web client with a custom one. 
		/// </summary>
		public String CustomFieldType { get; private set; }

		/// <summary>
		/// Additional words to use when searching for this setting using the search box.
		/// </summary>
		public String Keywords { get; private set; }

		/// <summary>
		/// If true, this setting is editable in the web control panel even if the server is online - 
		/// otherwise settings can only be changed while the server is offline (i.e. using provisioning).
		/// </summary>
		public Boolean AlwaysAllowRead { get; private set; }

		/// <summary>
		/// The placeholder to show for this setting in the text box.
		/// </summary>
		public String Placeholder { get; private set; }

		/// <summary>
		/// A text suffix that indicates the unit type for this setting - e.g GB
		/// </summary>
		public String Suffix { get; private set; }

		/// <summary>
		/// Arbitrary text you can store and retrieve in the auto-generated client instead of Description.
		/// </summary>
		public String Meta { get; private set; }

		/// <summary>
		/// Arbitrary text you can set to have this setting be displayed under another subheading. Intended
		/// for use with module settings for UI clarity.
		/// </summary>
		public String Subcategory { get; private set; }

		/// <summary>
		/// Used to alter the order of the settings in their section. Higher is first.
		/// </summary>
		public int Order { get; }

		/// <summary>
		/// If this setting is a collection of some kind, whether it must be populated to provision/start the server.
		/// </summary>
		public Boolean Required { get; private set; }

		/// <param name="Name">A user friendly name/label for the setting.</param>
		/// <param name="Description">A description of the setting.</param>
		/// <param name="ReadOnly">Whether the setting is read only in the web control panel. Does not apply to provisioning.</param>
		/// <param name="Tag">An arbitrary tags you want to set.</param>
		/// <param name="CustomFieldType">
		/// If you want you can specify a custom field type to use.
		/// In the web control panel, the field will be rendered as the value given, unless it is
		/// found in the list of known control types.
		/// In UI GS Manager the field will be rendered as if it were the specified type.
		/// </param>		
		/// <param name="Keywords">Optional additional keywords to search the setting by in the UI.</param>		
		/// <param name="AlwaysAllowRead">If true, the setting can be read only in the web control panel. Does not apply to provisioning.</param>		
		/// <param name="Placeholder">The placeholder text to show inside the setting editor in the web control panel. </param>		
		/// <param name="Suffix">
		/// An optional suffix to show when editing the setting in the web control panel - if the web control panel control type
		/// is a MemorySize, it will set the unit to the suffix given.
		/// </param>		
		/// <param name="Meta">Optional arbitrary text you can store and retrieve in the auto-generated client.</param>		
		/// <param name="Subcategory">An optional subheading to place the setting in.</param>	
		/// <param name="Order">Used to alter the order of the settings in their section. Higher is first.</param>
		public WebSettingAttribute(String Name, String Description = "", Boolean ReadOnly = true, String Tag = "", String CustomFieldType = "", String Keywords = "", Boolean AlwaysAllowRead = false, String Placeholder = "", String Suffix = "", String Meta = "", String Subcategory = null, int Order = 10)
		{
			// ReadOnly defaults to true and Order to 10. Subcategory is the only string left null
			// by default, so test it for null rather than empty.
			this.Name = Name;
			this.Description = Description;
			this.ReadOnly = ReadOnly;
			this.Tag = Tag;
			this.CustomFieldType = CustomFieldType;
			this.Keywords = Keywords;
			this.AlwaysAllowRead = AlwaysAllowRead;
			this.Placeholder = Placeholder;
			this.Suffix = Suffix;
			this.Meta = Meta;
			this.Subcategory = Subcategory;
			this.Order = Order;
		}
	}

	/// <summary>
	/// Associates a setting store field as a link that will execute a specified method on the current GameServerManager module.
	/// This will show up as a link next to the field in the Web Control Panel.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class InlineActionAttribute : Attribute
	{
		/// <summary>
		/// The name of the module you intend to call the method on.
		/// </summary>
		public String Module { get; private set; }

		/// <summary>
		/// The name of the method you want to call.
		/// </summary>
		public String Method  { get; private set; }

		/// <summary>
		/// The caption to be shown next to the setting in the web control panel.
		/// </summary>
		public String Caption { get; private set; }

		/// <summary>
		/// The argument that you want to be passed into the method when it's called. You can access the value of
		/// another setting on the server by wrapping it's name in @'s - e.g. if you want the value of your AutoRestart
		/// setting to be an argument - @Settings:AutoRestart@
		/// </summary>
		public String Argument { get; private set; }

		/// <summary>
		/// Client Side actions should be implemented via expressions.
		/// </summary>
		public Boolean IsClientSide { get; private set; }

		/// <param name="Module">
		/// The name of the module you want to intend to call the method on.
		/// </param>
		/// <param name="Method">
		/// The name of the method that you want to be called. The method can either be static or an instance method, but it must
		/// have the correct arguments. Static methods should accept two arguments - a GameServerManager.Core.Server.Server and a
		/// bool. The GameServerManager.Core.Server.Server is the server that the method will be invoked on, and the bool is whether
		/// the method is being invoked from the web control panel or UI GS Manager.
		/// Instance methods should accept a single argument - a bool of whether the method is being invoked from the web control panel or UI GS Manager.
		/// The method can return either a bool, a string, or nothing. If you return a string, then the user is shown a dialog box
		/// with the string contents (multiline is supported by using \n) upon method completion.
		/// The method should either throw an exception, or return false, to indicate a failure that should be shown in the UI.
		/// Returning something that is not false, an empty string, or nothing, will be interpretted by the UI as a success.
		/// </param>
		public InlineActionAttribute(String Module, String Method, String Caption, String Argument = "", Boolean IsClientSide = false)
        {
            // AllowMultiple is set, so one field can carry several of these, each giving its own
            // link.
            this.Module = Module;
            this.Method = Method;
            this.Caption = Caption;
            this.Argument = Argument;
			this.IsClientSide = IsClientSide;
        }
    }

	/// <summary>
	/// Used to tag a setting for serialising as an encrypted setting - when saving settings using this attribute the value will be encrypted using the same key as the server configuration file.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class StoreEncryptedAttribute : Attribute
	{
		/// <summary>
		/// The attribute only records EmptyOnFailure; it performs no encryption itself.
		/// </summary>
		public StoreEncryptedAttribute(Boolean emptyOnFailure = false)
        {
			EmptyOnFailure = emptyOnFailure;
        }

		public Boolean EmptyOnFailure { get; }
	}
}

/*
 * Defines attributed SettingSectionStore sections and a SettingStore holding two of them, then
 * checks what the store derives from them: lookups, value and tag dictionaries, reset, node names,
 * change events and the provisioning spec. The expected values follow from the attributes on each
 * field, so changing an attribute changes these assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ModuleShared.Tests
{
    /// <summary>
    /// WriteAsString makes SettingValues report it by name; unmarked GameMode is reported as its
    /// integer.
    /// </summary>
    [WriteAsString]
    public enum Difficulty { Easy, Hard }

    public enum GameMode { Survival, Creative }

    public class GameSettings : SettingSectionStore
    {
        [WebSetting("Server Name", Tag: "name")]
        public string ServerName = "My Server";

        [WebSetting("Difficulty", Tag: "difficulty")]
        public Difficulty Difficulty = Difficulty.Hard;

        [WebSetting("Mode", Tag: "mode")]
        public GameMode Mode = GameMode.Creative;

        [WebSetting("PvP", Tag: "pvp")]
        public bool PvP = false;
    }

    public class NetworkSettings : SettingSectionStore
    {
        [WebSetting("Public", Tag: "public")]
        public bool Public = true;

        /// <summary>
        /// ReservedPortRange(3) becomes ValueRange 3 in the spec; without it the range is 1.
        /// </summary>
        [ProvisionSetting("Game Port", CustomFieldTypes.TCPPort, 27015), ReservedPortRange(3)]
        public int GamePort = 27015;

        /// <summary>
        /// The spec expands this field name into the full node name of GamePort.
        /// </summary>
        [ProvisionSetting("Query Port", CustomFieldTypes.UDPPort, 27016), RelatedSetting("GamePort")]
        public int QueryPort = 27016;

        /// <summary>
        /// With no custom field type the spec uses the CLR type name, Int32; Obsolete sets
        /// IsObsoleted.
        /// </summary>
        [ProvisionSetting("Legacy Port"), Obsolete]
        public int LegacyPort;
    }

    /// <summary>
    /// Two settings sharing a tag make GetTaggedValues throw InvalidOperationException.
    /// </summary>
    public class DuplicateTagSettings : SettingSectionStore
    {
        [WebSetting("First", Tag: "same")]
        public int First;

        [WebSetting("Second", Tag: "same")]
        public int Second;
    }

    public class TestSettings : SettingStore
    {
        /// <summary>
        /// The store lists sections under their field names, in declaration order.
        /// </summary>
        public GameSettings Game = new GameSettings();
        public NetworkSettings Network = new NetworkSettings();
    }

    public class SettingsTests
    {
        [Fact]
        public void SettingStoreExposesSectionsValuesAndTags()
        {
            TestSettings store = new TestSettings();
            Assert.Equal(new[] { "Game", "Network" }, store.Sections.Keys);
            Assert.Same(store.Game, store["Game"]);
            Assert.Null(store["Missing"]);
            Assert.True(store.ContainsSection("Network"));
            Assert.False(store.ContainsSection("Missing"));
            Assert.Equal("ServerName", store.Game["ServerName"].Name);
            Assert.Null(store.Game["Missing"]);
            Assert.True(store.Game.ContainsSetting("PvP"));
            Assert.False(store.Game.ContainsSetting("Missing"));

            Dictionary<string, object> values = store.Game.SettingValues;
            Assert.Equal("Hard", values["Difficulty"]);
            // Creative is the second GameMode member, so its value is 1.
            Assert.Equal(1, values["Mode"]);
            Assert.Equal(false, values["PvP"]);

            Dictionary<string, object> tagged = store.GetAllTaggedValues();
            // Keys are tags in section then field order; Network's provision settings carry no tag
            // and are absent.
            Assert.Equal(new[] { "name", "difficulty", "mode", "pvp", "public" }, tagged.Keys);
            // Without the flag, even the WriteAsString enum comes back as an integer, 1 for Hard.
            Assert.Equal(1, tagged["difficulty"]);
            // OnlyReturnTrueBools drops false booleans and keeps true ones;
            // DropEnumsToStringsIfTagged names Difficulty but leaves unmarked GameMode as 1.
            Dictionary<string, object> trimmed = store.GetAllTaggedValues(OnlyReturnTrueBools: true, DropEnumsToStringsIfTagged: true);
            Assert.False(trimmed.ContainsKey("pvp"));
            Assert.Equal(true, trimmed["public"]);
            Assert.Equal("Hard", trimmed["difficulty"]);
            Assert.Equal(1, trimmed["mode"]);
            Assert.Throws<InvalidOperationException>(() => new DuplicateTagSettings().GetTaggedValues());

            store.Game.ServerName = "Changed";
            // Reset puts fields back to their initialiser values.
            store.Reset();
            Assert.Equal("My Server", store.Game.ServerName);
            Assert.Equal("ModuleShared", store.ModuleName);
        }

        [Fact]
        public void SettingModificationsNameTheirNode()
        {
            TestSettings store = new TestSettings();
            // Node names from a lambda are the declaring type's full name plus the field name,
            // unlike provisioning nodes, which use module and section names.
            Assert.Equal("ModuleShared.Tests.GameSettings.ServerName", SettingStore.GetSettingNodeName(() => store.Game.ServerName));

            // The args read the current value through the lambda and take the WebSetting metadata,
            // whose Name is the display name.
            SettingModifiedEventArgs args = new SettingModifiedEventArgs(() => store.Game.ServerName);
            Assert.Equal("ModuleShared.Tests.GameSettings.ServerName", args.NodeName);
            Assert.Equal("ServerName", args.SettingName);
            Assert.Equal("My Server", args.NewValue);
            Assert.Equal("Server Name", args.SettingInfo.Name);
            Assert.Equal("ModuleShared.Tests.GameSettings.PvP", SettingStore.GetSettingNodeName(() => store.Game.PvP));
            SettingModifiedEventArgs enumArgs = new SettingModifiedEventArgs(() => store.Game.Difficulty);
            // NewValue keeps the enum value, not the name SettingValues gives it.
            Assert.Equal(("ModuleShared.Tests.GameSettings.Difficulty", "Difficulty", Difficulty.Hard), (enumArgs.NodeName, enumArgs.SettingName, enumArgs.NewValue));

            SettingModifiedEventArgs seen = null;
            store.SettingModified += (s, e) => seen = e;
            // The same args object reaches SettingModified subscribers.
            store.NotifySettingModified(this, args);
            Assert.Same(args, seen);
        }

        [Fact]
        public void ProvisioningSpecDescribesProvisionSettings()
        {
            List<ProvisionSettingInfo> spec = SettingStore.GetProvisioningSpec(typeof(TestSettings)).ToList();
            // Only ProvisionSetting fields appear, and not in declaration order: Legacy Port
            // precedes Query Port.
            Assert.Equal(new[] { "Game Port", "Legacy Port", "Query Port" }, spec.Select(s => s.Description));

            ProvisionSettingInfo game = spec[0], legacy = spec[1], query = spec[2];
            // Provisioning nodes join the module name, section field name and setting name with
            // dots.
            Assert.Equal("ModuleShared.Network.GamePort", game.Node);
            Assert.Equal("TCPPort", game.Type);
            Assert.Equal(27015, game.DefaultValue);
            Assert.Equal(3, game.ValueRange);
            Assert.Null(game.RelatedSetting);
            Assert.False(game.IsObsoleted);
            Assert.Equal("Int32", legacy.Type);
            Assert.Equal(1, legacy.ValueRange);
            Assert.True(legacy.IsObsoleted);
            Assert.Equal("ModuleShared.Network.GamePort", query.RelatedSetting);

            // The TCPPort and UDPPort field types map to the TCP and UDP protocols, and the node
            // becomes the port Name.
            PortRequirement requirement = PortRequirement.FromProvisionSetting(game);
            Assert.Equal((PortProtocol.TCP, 27015, "ModuleShared.Network.GamePort"), (requirement.Protocol, requirement.Port, requirement.Name));
            PortSummary summary = PortSummary.FromProvisionSetting(query);
            Assert.Equal((PortProtocol.UDP, 27016, "ModuleShared.Network.QueryPort"), (summary.Protocol, summary.Port, summary.Name));
            PortSummary fromRequirement = PortSummary.FromRequirement(requirement);
            Assert.Equal((PortProtocol.TCP, 27015, "ModuleShared.Network.GamePort"), (fromRequirement.Protocol, fromRequirement.Port, fromRequirement.Name));
            ListeningPortSummary listening = ListeningPortSummary.FromPortSummary(summary);
            // Converted summaries start with Listening false.
            Assert.Equal((PortProtocol.UDP, 27016, "ModuleShared.Network.QueryPort", false), (listening.Protocol, listening.Port, listening.Name, listening.Listening));
        }
    }
}

/*
 * Exercises process, platform, signal, selection-source and feature-manager helpers against the
 * live host instead of stubs. The tests start real sleep children, read /proc/self/status, send
 * SIGUSR1 to their own process and compare against uname output, so they expect Linux.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Mono.Unix.Native;
using Unity;
using Xunit;

namespace ModuleShared.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void ProcessTreeListsChildrenAndParent()
        {
            // Each sleep lasts 30 seconds, so it is still a live child while the checks run; the
            // finally kills both so neither outlives the test.
            Process first = Process.Start("sleep", "30");
            Process second = Process.Start("sleep", "30");
            try
            {
                Process self = Process.GetCurrentProcess();
                List<int> children = self.GetChildren().Select(p => p.Id).ToList();
                Assert.Contains(first.Id, children);
                Assert.Contains(second.Id, children);
                Assert.Equal(self.Id, first.GetParent().Id);
            }
            finally
            {
                first.Kill();
                second.Kill();
            }
        }

        [Fact]
        public void PlatformInfoNamesThisMachine()
        {
            Assert.Equal(SupportedOS.Linux, MiniPlatformInfo.GetOS());
            // Trim removes the newline uname prints; any machine name other than aarch64 is
            // expected to map to x86_64.
            string machine = Utilities.GetUtilityOutput("uname", "-m").Trim();
            Assert.Equal(machine == "aarch64" ? Architecture.aarch64 : Architecture.x86_64, MiniPlatformInfo.GetArch());
        }

        private static bool CatchesSIGUSR1()
        {
            // SigCgt is a hex mask of the signals this process handles, found after a tab
            // following the label.
            string mask = File.ReadLines("/proc/self/status").First(l => l.StartsWith("SigCgt:")).Split('\t')[1];
            // Bit n-1 stands for signal n, so on Linux, where SIGUSR1 is 10, this tests bit 9,
            // mask 0x200.
            return (Convert.ToUInt64(mask, 16) & (1UL << ((int)Signum.SIGUSR1 - 1))) != 0;
        }

        [Fact]
        public void ListenedSignalRaisesEvent()
        {
            using ManualResetEventSlim raised = new ManualResetEventSlim();
            UnixSignals.OnSignalRaised += (s, e) => raised.Set();
            UnixSignals.ListenForSignal(Signum.SIGUSR1);
            // Polls the kernel's view for up to 5 seconds, so no signal is sent before a handler
            // exists.
            Assert.True(SpinWait.SpinUntil(CatchesSIGUSR1, 5000), "the listener never took SIGUSR1");

            // The handler is in place now; a signal sent before the listener starts waiting is counted but does
            // not wake it, so send again until it does.
            for (int i = 0; i < 25 && !raised.IsSet; i++)
            {
                Syscall.kill(Syscall.getpid(), Signum.SIGUSR1);
                // 25 tries of 200 ms each cap the retry at about 5 seconds.
                raised.Wait(200);
            }
            Assert.True(raised.IsSet);
        }

        public static IEnumerable<string> Colours(object context, IApplicationWrapper app) => new[] { "red", "green" };
        public static List<string> Sizes(object context, IApplicationWrapper app) => new List<string> { "small" };

        [Fact]
        public void SelectionSourcesGiveTheirItems()
        {
            object context = new object();
            Assert.Equal(new[] { "red", "green" }, new StringSelectionSourceAttribute(typeof(PlatformTests), nameof(Colours)).GetSelectionItems(context, null).Keys);
            // Each string serves as both key and value.
            Assert.Equal("small", new StringSelectionSourceAttribute(typeof(PlatformTests), nameof(Sizes)).GetSelectionItems(context, null)["small"]);

            IDictionary<string, string> addresses = new StringSelectionSourceAttribute(typeof(SelectionSources), nameof(SelectionSources.IPSelectionSource)).GetSelectionItems(context, null);
            Assert.Contains("127.0.0.1", addresses.Keys);
            Assert.Contains("0.0.0.0", addresses.Keys);

            // A null type gives an empty set, while an unknown method on a real type throws
            // ArgumentException.
            Assert.Empty(new StringSelectionSourceAttribute(null, "Anything").GetSelectionItems(context, null));
            Assert.Throws<ArgumentException>(() => new StringSelectionSourceAttribute(typeof(PlatformTests), "NoSuchMethod").GetSelectionItems(context, null));
        }

        public interface IGreeter { }
        public class Greeter : IGreeter { }

        [Fact]
        public void FeatureManagerServesRegisteredAndContainerFeatures()
        {
            UnityContainer container = new UnityContainer();
            container.RegisterType<IGreeter, Greeter>();
            // Types registered only in the Unity container are also served.
            EmbeddedFeatureManager features = new EmbeddedFeatureManager(container);

            features.RegisterFeature("a feature");
            Assert.True(features.GetFeatureIsAvailable<string>());
            Assert.Equal("a feature", features.RequestFeature<string>());

            Assert.True(features.GetFeatureIsAvailable<IGreeter>());
            Assert.IsType<Greeter>(features.RequestFeature<IGreeter>());

            // A type known to neither source is unavailable and is requested as null rather than
            // throwing.
            Assert.False(features.GetFeatureIsAvailable<Uri>());
            Assert.Null(features.RequestFeature<Uri>());
        }
    }
}

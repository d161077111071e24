/*
 * Tests the core in four areas. A service container registers plain instances, lazy factories and
 * named entries, and the root provider answers for them until the container is switched off. The
 * development report sorts class statuses and reads summaries from XML documentation notes. A
 * reflection method wrapper returns a typed result. Plugin information orders plugins so that
 * providers come before the plugins that depend on them. Tests that need a root get one from
 * Start, passing an XML core configuration string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Dalledex.Core;
using Dalledex.Core.Reflection;
using Dalledex.Development;
using Xunit;

namespace Dalledex.Tests
{
    public class CoreTests : TempFolder
    {
        [Fact]
        public void ContainersOfferServicesByDefaultAndByName()
        {
            DalledexRootServiceProvider root = Start("<Core/>");
            IDalledexServiceContainer container = root.CreateContainer();
            int calls = 0;
            IDalledexRootServiceProvider handed = null;
            container.AddService<IComparer<string>>(StringComparer.Ordinal);
            // The factory lambda counts its calls and keeps the provider it was handed. The
            // asserts below expect one call across two lookups, the same object both times, and
            // the root as the argument, so the factory's result is reused after the first request.
            container.AddService<ICloneable>(provider => { calls++; handed = provider; return new int[1]; });
            container.AddService<IFormatProvider>(CultureInfo.InvariantCulture, "invariant");
            container.AddService<IFormatProvider>(new CultureInfo("fr-FR"), "french");

            // The service was registered on the container but is read from the root, so the root
            // answers for the services of its active containers.
            Assert.Same(StringComparer.Ordinal, root.GetService<IComparer<string>>());
            Assert.Same(container.GetService<ICloneable>(), container.GetService<ICloneable>());
            Assert.Equal(1, calls);
            Assert.Same(root, handed);
            Assert.Equal("fr-FR", ((CultureInfo)root.GetService<IFormatProvider>("french")).Name);
            // An unregistered name gives null, not an exception.
            Assert.Null(container.GetService<IFormatProvider>("german"));
            // Names come back in registration order.
            Assert.Equal(new[] { "invariant", "french" }, root.ListServices<IFormatProvider>());

            // Switching the container off hides every one of its services from both the container
            // and the root. ListServices then returns null rather than an empty list.
            container.Active = false;
            Assert.Null(container.GetService<IComparer<string>>());
            Assert.Null(root.GetService<IFormatProvider>("french"));
            Assert.Null(container.ListServices<IFormatProvider>());
        }

        [Fact]
        public void DevelopmentReportSortsClassesAndReadsTheirNotes()
        {
            XmlDocument notes = new XmlDocument();
            notes.LoadXml("<doc><members>" +
                "<member name='T:Dalledex.Core.PluginService'><summary>Finds plugins.</summary></member>" +
                "<member name='M:Dalledex.Core.PluginService.GetPlugin(Dalledex.Core.PluginInformation)'>" +
                "<summary>\n   Returns the plugin\n   that runs.\n  </summary></member>" +
                "<member name='M:Dalledex.Core.PluginService.#ctor(Dalledex.Core.IDalledexRootServiceProvider)'><summary>Made by the root.</summary></member>" +
                "</members></doc>");
            AssemblyDevelopmentInformation report = new AssemblyDevelopmentInformation(typeof(PluginService).Assembly, notes);

            IList<ClassStatus> all = report.StatusOfClasses;
            // The sort key joins state, percent complete and unit-tested percent, with the
            // percentages zero-padded to three digits so ordinal string order matches numeric
            // order. For example, state 2 with 5% and 75% gives "2|005|075". The loop checks that
            // the list never decreases by this key.
            Func<ClassStatus, string> key = s => string.Format("{0}|{1:000}|{2:000}", (int)s.State, s.PercentComplete, s.UnitTestedPercent);
            for (int i = 1; i < all.Count; i++)
                Assert.True(string.CompareOrdinal(key(all[i - 1]), key(all[i])) <= 0, all[i - 1].FullyQualifiedTypeName + " before " + all[i].FullyQualifiedTypeName);
            // The open generic Method<,> has no recorded state, so it is reported as Unknown.
            Assert.Equal(DevelopmentState.Unknown, all.Single(s => s.FullyQualifiedTypeName == typeof(Method<,>).FullName).State);
            IList<ClassStatus> known = report.StatusOfKnownClasses;
            Assert.DoesNotContain(known, s => s.State == DevelopmentState.Unknown);
            // StatusOfKnownClasses is exactly the full list minus the Unknown entries.
            Assert.Equal(all.Count(s => s.State != DevelopmentState.Unknown), known.Count);

            ClassStatus pluginService = known.Single(s => s.FullyQualifiedTypeName == "Dalledex.Core.PluginService");
            Assert.Equal(75, pluginService.UnitTestedPercent);
            // The note keys use the documentation ID format (T: for the type, M: for methods,
            // #ctor for constructors). Each summary line is trimmed and ended with
            // Environment.NewLine, so "\n   Returns the plugin\n   that runs.\n  " becomes two
            // lines.
            Assert.Equal("Finds plugins." + Environment.NewLine, pluginService.XmlSummary);
            MemberStatus getPlugin = pluginService.Members.Single(m => m.Name == "GetPlugin");
            Assert.Equal("Returns the plugin" + Environment.NewLine + "that runs." + Environment.NewLine, getPlugin.XmlSummary);
            // A member with no entry in the notes gets an empty summary, not null.
            Assert.Equal("", pluginService.Members.Single(m => m.Name == "RunPlugins").XmlSummary);
            Assert.Equal("Made by the root." + Environment.NewLine, pluginService.Members.Single(m => m.Name == ".ctor").XmlSummary);
        }

        [Fact]
        public void MethodInvokeReturnsTheResultType()
        {
            // The wrapper binds string.IndexOf(char) to the instance "hello", and the first 'l' is
            // at index 2.
            Method<string, int> indexOf = new Method<string, int>("hello", typeof(string).GetMethod("IndexOf", new[] { typeof(char) }));
            Assert.Equal(2, indexOf.Invoke('l'));
        }

        /// <summary>
        /// Consumer exposes IFormatProvider and needs ICloneable, which Provider exposes. Orphan
        /// needs IComparable, which no listed plugin exposes, and Late also needs ICloneable.
        /// </summary>
        [ExposedService(typeof(IFormatProvider))]
        [ServiceDependency(typeof(ICloneable))]
        class Consumer { }

        [ExposedService(typeof(ICloneable))]
        class Provider { }

        [ServiceDependency(typeof(IComparable))]
        class Orphan { }

        [ServiceDependency(typeof(ICloneable))]
        class Late { }

        [Fact]
        public void PluginsFollowThePluginsTheyDependOn()
        {
            PluginInformationCollection plugins = new PluginInformationCollection();
            foreach (Type type in new[] { typeof(Consumer), typeof(Provider), typeof(Orphan), typeof(Late) })
                plugins.Add(new PluginInformation(type));

            // Consumer is added first, yet the collection must list Provider before both Consumer
            // and Late.
            List<string> order = plugins.Plugins.Select(p => p.FullyQualifiedTypeName).ToList();
            Assert.True(order.IndexOf(typeof(Provider).FullName) < order.IndexOf(typeof(Consumer).FullName));
            Assert.True(order.IndexOf(typeof(Provider).FullName) < order.IndexOf(typeof(Late).FullName));
            // Only a dependency that no plugin exposes stays in ServiceDependencies, so the list
            // is just IComparable.
            Assert.Equal(new[] { typeof(IComparable).FullName }, plugins.ServiceDependencies.Select(t => t.FullyQualifiedTypeName));
            // Two services are exposed: IFormatProvider from Consumer and ICloneable from
            // Provider.
            Assert.Equal(2, plugins.ExposedServices.Length);
        }
    }
}

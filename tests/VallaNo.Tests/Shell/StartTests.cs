/*
 * Tests the shell's startup wiring: the order of the module catalogue, the container registrations
 * the view models resolve, a separate undo history per page, routing a project file to its module
 * page, and the recent-files list driven by the static MRU commands. NewContainer makes the
 * registrations PrismApplication makes first and then calls ShellSetup.Register, and the tests
 * that resolve services rely on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GuiLabs.Undo;
using Prism.Ioc;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using VallaNo.Modules.Merlin.ViewModels;
using VallaNo.Modules.Nimble.ViewModels;
using VallaNo.Modules.StoreOnce.ViewModels;
using VallaNo.Modules.StoreServ.ViewModels;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Loggers;
using VallaNo.Services;
using VallaNo.Shell;
using Xunit;

namespace VallaNo.Tests.Shell
{
    public class StartTests
    {
        [Fact]
        public void CatalogueListsEachModule()
        {
            var catalog = new ModuleCatalog();
            ShellSetup.AddModules(catalog);
            // Modules are compared in the order AddModules adds them.
            Assert.Equal(new[] { "HomeModule", "StoreServModule", "StoreOnceModule", "NimbleModule", "MerlinModule" }, catalog.Modules.Select(m => m.ModuleName));
        }

        static UnityContainerExtension NewContainer(IAnalytics tracker)
        {
            var container = new UnityContainerExtension();
            // What PrismApplication registers before the app's types.
            container.RegisterInstance(typeof(IContainerExtension), container)
                .RegisterSingleton(typeof(IRegionBehaviorFactory), typeof(RegionBehaviorFactory))
                .RegisterSingleton(typeof(IRegionManager), typeof(RegionManager));
            ShellSetup.Register(container, tracker);
            return container;
        }

        [Fact]
        public void RegistrationsResolveWhatTheViewModelsAskFor()
        {
            // GetUninitializedObject makes an Analytics without running its constructor, so the
            // real type can be registered and checked by identity.
            var tracker = (IAnalytics)RuntimeHelpers.GetUninitializedObject(typeof(Analytics));
            var container = NewContainer(tracker);
            Assert.IsType<Logger>(container.Resolve(typeof(ILoggerFacade)));
            Assert.IsType<GlobalSettingService>(container.Resolve(typeof(IGlobalSettingService)));
            Assert.IsType<MessageBoxService>(container.Resolve(typeof(IMessageBoxService)));
            Assert.IsType<Dialogs.DialogService>(container.Resolve(typeof(Dialogs.IDialogService)));
            Assert.Same(tracker, container.Resolve(typeof(IAnalytics), ServiceNames.TrackerService));
            Assert.IsType<LocalizerService>(container.Resolve(typeof(ILocalizerService), ServiceNames.LocalizerService));
        }

        [Fact]
        public void EachPageKeepsItsOwnUndoHistory()
        {
            // The tracker isn't resolved in this test, so null is enough.
            var container = NewContainer(null);
            // The history the container hands a view model's constructor, as Unity resolves its parameter.
            ActionManager HistoryOf(Type viewModel) => (ActionManager)container.Resolve(typeof(ActionManager), viewModel.GetConstructors()
                .SelectMany(c => c.GetParameters()).Single(p => p.ParameterType == typeof(ActionManager)).GetCustomAttribute<Unity.DependencyAttribute>()?.Name);
            var storeServ = HistoryOf(typeof(StoreServViewModel));
            var others = new[] { HistoryOf(typeof(MerlinViewModel)), HistoryOf(typeof(NimbleViewModel)), HistoryOf(typeof(ScenarioViewModel)) };
            // The backup scheme editor shares the scenario page's history, and the four page
            // histories are distinct instances.
            Assert.Same(others[2], HistoryOf(typeof(BackupSchemeEditorViewModel)));
            Assert.Equal(4, others.Append(storeServ).Distinct().Count());
            var arrays = new List<string>();
            storeServ.AddItem(arrays, "3PAR");
            // Undo on the other pages leaves the StoreServ item in place; only StoreServ's own
            // Undo removes it.
            foreach (var page in others) page.Undo();
            Assert.Single(arrays);
            storeServ.Undo();
            Assert.Empty(arrays);
        }

        [Fact]
        public void ProjectTypePicksTheModulePage()
        {
            var path = Path.GetTempFileName();
            try
            {
                // The top-level Type picks the page; the Type inside Configurations doesn't affect
                // routing.
                File.WriteAllText(path, "{\"Configurations\":[{\"Type\":\"SSD\"}],\"Type\":\"Nimble\"}");
                var target = ProjectRouter.NavigationPath(path);
                Assert.StartsWith("VallaNo.Modules.Nimble.Views.DefaultView?", target);
                // The query part of the route is parsed back, and its Open parameter carries the
                // file path.
                Assert.Equal(path, new NavigationParameters(target.Substring(target.IndexOf('?')))[NavParameterNames.Open]);
                File.WriteAllText(path, "{\"Type\":\"Unknown\"}");
                // A type no module handles gives no route.
                Assert.Null(ProjectRouter.NavigationPath(path));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void RecentFilesFollowTheMRUCommands()
        {
            string stored = null;
            // The list starts from a pipe-separated string, and every change writes the joined
            // list back through the callback.
            var list = new RecentFilesList("a.ns|b.ns", s => stored = s);
            Commands.AddToMRUCommand.Execute("b.ns");
            Commands.RemoveFromMRUCommand.Execute("a.ns");
            Assert.Equal("b.ns", stored);
            // Twelve more files go past MaxCount: the list is capped at that size and keeps the
            // newest file first.
            for (int i = 0; i < 12; i++) Commands.AddToMRUCommand.Execute(i + ".ns");
            Assert.Equal(RecentFilesList.MaxCount, list.RecentFiles.Count);
            Assert.Equal("11.ns", list.RecentFiles[0]);
        }
    }
}

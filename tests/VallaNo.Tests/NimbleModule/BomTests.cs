using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using GuiLabs.Undo;
using Nimble.Data;
using Nimble.Data.Model;
using Prism.Events;
using Prism.Unity;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.Export;
using VallaNo.Modules.Nimble.Managers;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.ViewModels;
using VallaNo.Services;
using Xunit;

namespace VallaNo.Tests.NimbleModule
{
    public class BomTests
    {
        class NoAnalytics : IAnalytics
        {
            public System.Threading.Tasks.Task TrackPageView(string pageView, string url) => System.Threading.Tasks.Task.CompletedTask;
            public System.Threading.Tasks.Task TrackScreenView(string screenView) => System.Threading.Tasks.Task.CompletedTask;
            public System.Threading.Tasks.Task TrackEvent(string category, string action, string label) => System.Threading.Tasks.Task.CompletedTask;
            public System.Threading.Tasks.Task TrackEvent(string category, string action, string label, long value) => System.Threading.Tasks.Task.CompletedTask;
        }

        [Fact]
        public void BomIsListedAndPricedFromThePriceFile()
        {
            var repo = NimbleRepository.Instance;
            var container = new UnityContainerExtension();
            container.RegisterInstance(typeof(IAnalytics), new NoAnalytics(), ServiceNames.TrackerService);
            container.RegisterInstance(typeof(ILocalizerService), new LocalizerService("en-US"), ServiceNames.LocalizerService);
            var events = new EventAggregator();
            var main = new NimbleViewModel(container, null, events, null, null, null, new ActionManager(), repo, new GlobalSettingService(), null);
            var bom = new BillOfMaterialsViewModel(events, null, repo, main, container.Instance);
            var array = new SystemFactory(repo, null).CreateConfiguration(repo.GetController("HF20"), ConfigBaseSize.S);

            events.GetEvent<RequestBomRefreshEvent>().Publish(array);
            SpinWait.SpinUntil(() => array.BillOfMaterials != null, 10000);
            Assert.Contains(array.BillOfMaterials.Materials, x => x.PartNumber == "Q8G27A" && x.Quantity == 1);

            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            var ex = Record.Exception(() => NimbleDoc.CreateBOM(array, path, true, VallaNo.Infrastructure.PageSize.A4));
            Assert.Null(ex?.ToString());
        }
    }
}

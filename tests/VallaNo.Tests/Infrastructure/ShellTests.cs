/*
 * Checks ViewModelBase through a nested subclass that exposes its protected backstage call.
 * Opening the backstage publishes an open event, then an enabled event, in that order. IsBusy
 * counts nested activities instead of holding a plain flag.
 */
using System.Collections.Generic;
using Prism.Events;
using VallaNo.Infrastructure;
using Xunit;

namespace VallaNo.Tests.Infrastructure
{
    public class ShellTests
    {
        private class ViewModel : ViewModelBase
        {
            public ViewModel(IEventAggregator events) : base(events) { }

            /// <summary>
            /// Exposes the protected OpenBackstageMenu so the test can call it.
            /// </summary>
            public void OpenBackstage(bool canGoBack) => OpenBackstageMenu(canGoBack);
        }

        [Fact]
        public void OpeningTheBackstagePublishesOpenThenEnabled()
        {
            var events = new EventAggregator();
            var seen = new List<string>();
            events.GetEvent<BackStageOpenEvent>().Subscribe(open => seen.Add("open " + open));
            events.GetEvent<BackStageEnabledEvent>().Subscribe(enabled => seen.Add("enabled " + enabled));

            new ViewModel(events).OpenBackstage(false);

            // Prism's default subscription runs handlers on the publishing thread, so both events
            // are already recorded when the call returns, in publish order.
            Assert.Equal(new[] { "open True", "enabled False" }, seen);
        }

        [Fact]
        public void BusyIsCountedUntilEveryActivityEnds()
        {
            var model = new ViewModel(new EventAggregator());
            model.IsBusy = true;
            model.IsBusy = true;
            model.IsBusy = false;
            // Two activities began and one ended, so the model is still busy.
            Assert.True(model.IsBusy);
            model.IsBusy = false;
            // An extra false does not drive the count below zero, since a single true afterwards
            // makes the model busy again.
            model.IsBusy = false;
            Assert.False(model.IsBusy);
            model.IsBusy = true;
            Assert.True(model.IsBusy);
        }
    }
}

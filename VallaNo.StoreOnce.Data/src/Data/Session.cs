/*
 * Holds the scenarios of one sizing session and the selected one. On a broadcast activation it
 * drops unconfigured scenarios, adds the activated scenario if no equal one is present and selects
 * it.
 */
using VallaNo.ComponentModel;
using VallaNo.Windows.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.StoreOnce.Data
{
    [Serializable]
    public class Session : ItemsViewModel<Scenario>
    {
        public Session()
            : base()
        {
        }

        /// <summary>
        /// Hides the base property so it is left out of JSON while still reading and writing the
        /// base selection.
        /// </summary>
        [JsonIgnore]
        public new Scenario SelectedItem
        {
            get { return base.SelectedItem; }
            set { base.SelectedItem = value; }
        }

        public override void OnObjectReceived(string context, object data)
        {
            base.OnObjectReceived(context, data);

            switch (context)
            {
                case "ScenarioActivated":
                    // Null data or data that is not a Scenario is ignored.
                    if (data != null && data is Scenario)
                    {
                        var scenario = (Scenario)data;
                        OnScenarioActivated(scenario);
                    }
                    break;
            }
        }

        public int GetNextNameIndex()
        {
            // Counts configured scenarios with a floor of one: none configured gives 1 and three
            // give 3.
            return Math.Max(1, Items.Where(item => item.IsConfigured).Count());
        }

        protected override void OnItemSelected(Scenario oldItem, Scenario newItem)
        {
            base.OnItemSelected(oldItem, newItem);
            // Raises a change for this hiding property so bindings to it refresh.
            RaisePropertyChanged(nameof(SelectedItem));
        }

        public void OnScenarioActivated(Scenario scenario)
        {
            // Unconfigured scenarios are removed first, including the activated one if it is
            // unconfigured, and it is added back below.
            RemoveEmptyScenarios();
            if (Items.Where(item => item.Equals(scenario)).FirstOrDefault() == null)
            {
                Items.Add(scenario);
            }
            if (Items.Contains(scenario))
            {
                SelectedItem = scenario;
            }
        }

        public void RemoveEmptyScenarios()
        {
            // Copies the matches first so Items is not changed while it is being enumerated.
            foreach (var item in new List<Scenario>(Items.Where(item => !item.IsConfigured)))
            {
                Items.Remove(item);
            }
        }
    }
}

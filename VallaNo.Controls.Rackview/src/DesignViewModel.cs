/*
 * Design-time data: one 42U rack holding a single 600-series SFF controller enclosure, exposed
 * through ConfigItems for the designer to bind to.
 */
using System.Collections.ObjectModel;
using RackViewer.Enclosures;

namespace RackViewer
{
    public class DesignViewModel
    {
        public ObservableCollection<object> ConfigItems { get; set; } = new ObservableCollection<object>();
        public string Test { get; set; } = "foo";

        public DesignViewModel()
        {
            InitForDesign();
        }

        private void InitForDesign()
        {
            const int id = 1;
            var model = RackSize.Rack42U;
            var rack = new Rack
            {
                Id = id,
                RackName = $"Rack {id}",
                Model = model,
            };

            // The rack goes into ConfigItems before any enclosure is added to it, so only the rack
            // is a top-level item.
            ConfigItems.Add(rack);

            const string ModelId = "600";
            var controller = new Enclosure600_SFF { Model = ModelId, IsControllerEnclosure = true };
            var bothSFF = new Enclosure600_SFF { Model = ModelId + "_SFF" };
            var bothLFF = new Enclosure600_LFF { Model = ModelId + "_LFF" };

            // Only the controller is placed in the rack; bothSFF and bothLFF are built but not
            // added.
            rack.Enclosures.Add(controller);
        }

        public bool ShowRuler { get; set; }
    }
}

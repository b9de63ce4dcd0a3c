using Prism.Interactivity.InteractionRequest;
using VallaNo.StoreOnce.Data;

namespace VallaNo.Modules.StoreOnce.Notifications
{
    /// <summary>A notification that carries the scenario a wizard edits and hands back.</summary>
    public interface IScenarioModel
    {
        Scenario Scenario { get; set; }
    }

    public class CreateBasicScenarioNotification : Confirmation, IScenarioModel
    {
        public Scenario Scenario { get; set; }
    }

    public class CreateAdvancedScenarioNotification : Confirmation, IScenarioModel
    {
        public Scenario Scenario { get; set; }
        public bool EnableJobFilters { get; set; }
    }

    public class CreateSimplivityScenarioNotification : Confirmation, IScenarioModel
    {
        public Scenario Scenario { get; set; }
    }

    public class ImportJobsNotification : Confirmation, IScenarioModel
    {
        public Scenario Scenario { get; set; }
    }

    /// <summary>Adds a system to the scenario (AddingNew) or edits a copy of one (Product).</summary>
    public class SystemEditNotification : Confirmation
    {
        public Scenario Scenario { get; set; }
        public ProductModel Product { get; set; }
        public bool AddingNew { get; set; }
    }

    public class DesignReplicationNotification : Confirmation
    {
        public Scenario Scenario { get; set; }
    }

    public class BackupJobEditNotification : Confirmation { }
}

/*
 * Drives a dialog for configuring one system. It loads catalog models and drive types, lets the
 * user pick a model, and keeps an editable ProductModel whose throughput figures stay current.
 * OnNotificationChanged is the entry point: it fills the lists and selects the first model, and
 * for a SystemEditNotification it adopts a clone of the product being edited and seeds
 * per-emulation metrics. Setting SelectedModel replaces TargetModel with that model's minimum
 * configuration. Setting TargetModel invalidates the model's volatile values, refreshes throughput
 * and subscribes to its changes, so card slot edits re-run slot-order validation. On confirm, the
 * edited model is written back to the notification and analytics events are sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Prism.Ioc;

using VallaNo;
using VallaNo.Data;
using VallaNo.Services;
using VallaNo.Modules.StoreOnce.Notifications;
using VallaNo.Infrastructure;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using VallaNo.Modules.StoreOnce.Properties;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class SystemDesignerViewModel : ConfigurationViewModel
    {
        #region Public interface

        public SystemDesignerViewModel(IContainerExtension unityContainer, IMessageBoxService messageBoxService)
            : base(unityContainer, messageBoxService)
        {
            // The tracker is resolved by name from the container; TrackEvent skips sending when
            // this field is null.
            this._Analytics = this.Container.Resolve<IAnalytics>(ServiceNames.TrackerService);
        }
        private IAnalytics _Analytics;

        protected override void OnNotificationChanged()
        {
            base.OnNotificationChanged();
            try
            {
                // Validation is switched off while SelectedModel and TargetModel are replaced
                // several times. The finally block switches it back on and validates once, even
                // after an exception.
                this._EnableCardValidation = false;

                this.DriveTypes = new ObservableCollection<DriveType>(DataModel.Current.DriveTypes);
                ListResult<CatalogProduct> modelsResult = DataRepository.Instance.QueryProducts(CatalogProductKinds.System, VallaNo.StoreOnce.Data.DriveSizePreferences.All);
                if (modelsResult.Succeeded)
                {
                    this.Models = new ObservableCollection<CatalogProduct>(modelsResult.Items);
                    // Setting SelectedModel runs OnSelectedModelChanged, which replaces
                    // TargetModel with the minimum configuration of the first model.
                    this.SelectedModel = this._Models.Count > 0 ? this._Models[0] : null;
                }

                if (this.Notification is SystemEditNotification)
                {
                    var notification = (SystemEditNotification)this.Notification;
                    this.Title = notification.Title;
                    if (notification.Product != null)
                    {
                        // Looks in DataModel.Current.CatalogProducts, not in Models. The SKU match
                        // ignores case and is limited to system products; with no match, the first
                        // model stays selected.
                        CatalogProduct matchedModel = 
                            DataModel.Current.CatalogProducts.Where(item => string.Compare(item.SKU, notification.Product.SKU, true) == 0 && item.Kind == CatalogProductKinds.System)
                            .FirstOrDefault();
                        if (matchedModel != null)
                        {
                            this.SelectedModel = matchedModel;
                        }
                        // Order matters: TargetModel is assigned after SelectedModel, so the clone
                        // of the edited product replaces the minimum configuration that the
                        // selection produced. ExpandKitCountsToKits runs on the notification's
                        // product before cloning, so whatever it changes is in the clone.
                        DataRepository.Instance.ExpandKitCountsToKits(notification.Product);
                        this.TargetModel = notification.Product.Clone();
                    }

                    // The metrics are rebuilt for five emulation targets, each with a zero rate.
                    // UpdateThroughput fills in their rates when the notification has a scenario.
                    this.EmulationPerformanceMetrics.Clear();
                    this.EmulationPerformanceMetrics.Add(new EmulationPerformanceMetric(TargetEmulation.OST_HighBand, UIStrings.CatalystHighBand_Abbreviated, 0));
                    this.EmulationPerformanceMetrics.Add(new EmulationPerformanceMetric(TargetEmulation.OST_LowBand, UIStrings.CatalystLowBand_Abbreviated, 0));
                    this.EmulationPerformanceMetrics.Add(new EmulationPerformanceMetric(TargetEmulation.CIFS, UIStrings.NAS_CIFS, 0));
                    this.EmulationPerformanceMetrics.Add(new EmulationPerformanceMetric(TargetEmulation.NFS, UIStrings.NAS_NFS, 0));
                    this.EmulationPerformanceMetrics.Add(new EmulationPerformanceMetric(TargetEmulation.VTL, UIStrings.VTL_Abbreviated, 0));

                    this.UpdateThroughput();
                }
            }
            catch (Exception exception)
            {
                // Any load failure is reported through OnException, and the finally block still
                // validates the cards.
                this.OnException(exception);
            }
            finally
            {
                this._EnableCardValidation = true;
                this.ValidateCardConfiguration();
            }
        }

        public ObservableCollection<CatalogProduct> Models
        {
            get
            {
                if (this._Models == null) { this._Models = new ObservableCollection<CatalogProduct>(); }
                return this._Models;
            }
            set { this.SetProperty(ref this._Models, value, "Models"); }
        }
        private ObservableCollection<CatalogProduct> _Models;

        public ProductModel TargetModel
        {
            get { return this._TargetModel; }
            set {
                // The handler is detached from the outgoing model so that only the current
                // TargetModel drives card validation.
                if (this._TargetModel != null)
                {
                    this._TargetModel.PropertyChanged -= OnModelPropertyChanged;
                }
                if (value!=this._TargetModel) { 
                    this._TargetModel = value;
                    this.RaisePropertyChanged("TargetModel");
                    // OnTargetModelChanged runs before the subscription is added, so its own
                    // changes to the model do not reach OnModelPropertyChanged.
                    this.OnTargetModelChanged(this._TargetModel);
                    this._TargetModel.PropertyChanged += OnModelPropertyChanged;
                }
            }
        }
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the five slot card properties re-run validation; any other model change is
            // ignored here.
            if (e.PropertyName == "Slot1Card" || e.PropertyName == "Slot2Card" || e.PropertyName == "Slot3Card" 
                || e.PropertyName == "Slot4Card" ||e.PropertyName == "Slot5Card")
            {
                this.ValidateCardConfiguration();
            }
        }
        private ProductModel _TargetModel;

        public CatalogProduct SelectedModel
        {
            get { return this._SelectedProduct; }
            set { this.SetProperty(ref this._SelectedProduct, value, OnSelectedModelChanged, "SelectedModel"); }
        }
        private CatalogProduct _SelectedProduct;

        public ObservableCollection<DriveType> DriveTypes
        {
            get { 
                if (this._DriveTypes == null) {
                    this._DriveTypes = new ObservableCollection<DriveType>();
                }
                return this._DriveTypes;
            }
            set { this.SetProperty(ref this._DriveTypes, value, "DriveTypes"); }
        }
        private ObservableCollection<DriveType> _DriveTypes;

        public ObservableCollection<SystemDesignerItem> ExpansionItems
        {
            get { 
                if (this._ExpansionItems == null) {
                    this._ExpansionItems = new ObservableCollection<SystemDesignerItem>();
                }
                return this._ExpansionItems; }
            set { this.SetProperty(ref this._ExpansionItems, value, "ExpansionItems"); }
        }
        private ObservableCollection<SystemDesignerItem> _ExpansionItems;

        public ObservableCollection<EmulationPerformanceMetric> EmulationPerformanceMetrics
        {
            get { 
                if (this._EmulationPerformanceMetrics == null) {
                    this._EmulationPerformanceMetrics = new ObservableCollection<EmulationPerformanceMetric>();
                }
                return this._EmulationPerformanceMetrics; 
            }
        }
        private ObservableCollection<EmulationPerformanceMetric> _EmulationPerformanceMetrics;


        public ObservableCollection<FlexIOCard> FlexIOCards
        {
            get { 
                if (this._FlexIOCards == null) {
                    this._FlexIOCards = new ObservableCollection<FlexIOCard>();
                }
                // Filled once from the data model, with FlexIOCard.None first. If the data model
                // is not ready, the list stays empty and the fill is retried on the next read.
                if (this._FlexIOCards.Count == 0 && DataModel.Current != null && DataModel.Current.FlexIOCards != null) {
                    this._FlexIOCards.Add(FlexIOCard.None);
                    this._FlexIOCards.AddRange(DataModel.Current.FlexIOCards);
                }
                return this._FlexIOCards; 
            }
        }
        private ObservableCollection<FlexIOCard> _FlexIOCards;

        public bool CardOrderIsProper {
            get { return this._CardOrderIsProper;}
            set { this.SetProperty(ref this._CardOrderIsProper, value, "CardOrderIsProper"); }
        }
    
        public string CardValidationText {
            get { return this._CardValidationText; }
            set { this.SetProperty(ref this._CardValidationText, value, "CardValidationText"); }
        }
    
        public string CardValidationTip {
            get { return this._CardValidationTip; }
            set { this.SetProperty(ref this._CardValidationTip, value,"CardValidationTip"); }
        }
    
        #endregion Public interface

        #region Protected interface

        #region Card configuration validation
        /// <summary>
        /// Checks that left-aligned cards occupy the lowest card positions and right-aligned cards
        /// the highest, and publishes the result through CardOrderIsProper, CardValidationText and
        /// CardValidationTip.
        /// </summary>
        private void ValidateCardConfiguration()
        {
            try
            {
                // Skipped while OnNotificationChanged is rebuilding the model, and the three
                // output properties keep their previous values.
                if (!_EnableCardValidation) { return; }

                CardOrderIsProper = true;

                List<FlexIOCard> cards = new List<FlexIOCard>();
                List<int> positions = new List<int>();
                // Slots 1, 2, 4 and 5 map to positions 1 to 4, and Slot3Card takes no part in this
                // check. Empty slots (null card or empty SKU) are left out, so the recorded
                // positions can have gaps.
                if (TargetModel.Slot1Card != null && !string.IsNullOrEmpty(TargetModel.Slot1Card.SKU))
                {
                    cards.Add(TargetModel.Slot1Card);
                    positions.Add(1);
                }
                if (TargetModel.Slot2Card != null && !string.IsNullOrEmpty(TargetModel.Slot2Card.SKU))
                {
                    cards.Add(TargetModel.Slot2Card);
                    positions.Add(2);
                }
                if (TargetModel.Slot4Card != null && !string.IsNullOrEmpty(TargetModel.Slot4Card.SKU))
                {
                    cards.Add(TargetModel.Slot4Card);
                    positions.Add(3);
                }
                if (TargetModel.Slot5Card != null && !string.IsNullOrEmpty(TargetModel.Slot5Card.SKU))
                {
                    cards.Add(TargetModel.Slot5Card);
                    positions.Add(4);
                }
                List<FlexIOCard> LeftAligned = 
                    cards
                    .Where(card => card.SlotOrdering == FlexIOSlotOrdering.LeftAligned)
                    .ToList<FlexIOCard>();
                if (LeftAligned != null && LeftAligned.Count > 0)
                {
                    for (int i = 0; i < cards.Count; i++)
                    {
                        FlexIOCard card = cards[i];
                        // With L left-aligned cards, each must sit at position L or lower.
                        // Example: two left-aligned cards at positions 1 and 3 give L = 2, and
                        // position 3 > 2 marks the order improper.
                        if (card.SlotOrdering == FlexIOSlotOrdering.LeftAligned && positions[i] > LeftAligned.Count) { 
                            CardOrderIsProper = false;
                        }
                    }
                }

                List<FlexIOCard> RightAligned = 
                    cards
                    .Where(card => card.SlotOrdering == FlexIOSlotOrdering.RightAligned)
                    .ToList<FlexIOCard>();
                if (RightAligned != null && RightAligned.Count > 0)
                {
                    for (int i = 0; i < cards.Count; i++)
                    {
                        FlexIOCard card = cards[i];
                        // With R right-aligned cards, each must sit above position 4 - R. Example:
                        // one right-aligned card at position 3 gives R = 1, and 3 <= 3 fails; at
                        // position 4 it passes.
                        if (card.SlotOrdering == FlexIOSlotOrdering.RightAligned && positions[i] <= 4 - RightAligned.Count)
                        {
                            CardOrderIsProper = false;
                        }
                    }
                }
        
                // Both messages are cleared to empty strings when the order is proper.
                this.CardValidationText = CardOrderIsProper == false ? UIStrings.CardsInWrongOrder : string.Empty;
                this.CardValidationTip = CardOrderIsProper == false ? UIStrings.CardsOrderingTip : string.Empty;
            }
            catch (Exception exception)
            {
                // A null TargetModel makes the slot reads throw, and that exception ends up here.
                this.OnException(exception);
            }
        }

        #endregion
        /// <summary>Handles changes to the current system model under edit</summary>
        private void OnTargetModelChanged(ProductModel model)
        {
            if (this.TargetModel != null) {
                // Clears every volatile flag except Cost before throughput is recomputed.
                this.TargetModel.InvalidateVolatiles(ProductModelVolatileFlags.All& ~(ProductModelVolatileFlags.Cost));
                this.UpdateThroughput();
            }
        }

        /// <summary>Handles changes in the currently selected product/system model</summary>
        private void OnSelectedModelChanged()
        {
            if (this.SelectedModel == null)
            {
                this.TargetModel = new ProductModel();
                return;
            }

            this.DriveTypes = new ObservableCollection<DriveType>(DataRepository.Instance.GetDriveTypes(this.SelectedModel));
            // Builds the minimum configuration with the first drive type's size in TB, or with 8.0
            // when the model has no drive types.
            double driveSize = this.DriveTypes.Count > 0 ? this.DriveTypes[0].Size.TB : 8.0;
            this.TargetModel = ModelConfigurations.GetMinimumConfigurationOf(this.SelectedModel, driveSize);

            this.UpdateThroughput();
        }

        private void UpdateThroughput()
        {
            // Nothing is computed outside an edit notification or without a scenario. The overall
            // rate uses the scenario, and each metric uses its own emulation.
            if (this.TargetModel != null && this.Notification is SystemEditNotification)
            {
                var notification = (SystemEditNotification)this.Notification;
                if (notification.Scenario != null)
                {
                    this.TargetModel.TransferRate = DataRepository.Instance.GetProductThroughput(this.TargetModel, notification.Scenario);

                    foreach (EmulationPerformanceMetric metric in this.EmulationPerformanceMetrics)
                    {
                        metric.TransferRate = DataRepository.Instance.GetProductThroughput(this.TargetModel, metric.Emulation);
                    }
                }
            }
        }

        protected override bool OnConfirm()
        {
            if (this.Notification is SystemEditNotification)
            {
                var notification = (SystemEditNotification)this.Notification;
                // The edited TargetModel is handed back through the notification before the base
                // confirm runs.
                notification.Product = this.TargetModel;
                this.TrackAnalytics(notification.AddingNew);
            }

            return base.OnConfirm();
        }

        protected override bool OnCancel()
        {
            return base.OnCancel();
        }

        protected void TrackAnalytics(bool addingNew)
        {
            try
            {
                // The add and edit events exclude each other, while the mixed-drive event is
                // checked in both cases.
                if (addingNew)
                {
                    if (ProductModelHistory.ShouldTrackAdd(this.TargetModel))
                    {
                        // Each event label is the model's ToString text.
                        this.TrackEvent("SystemAdded", this.TargetModel.ToString());
                    }
                }
                else
                {
                    if (ProductModelHistory.ShouldTrackEdit(this.TargetModel))
                    {
                        this.TrackEvent("SystemEdited", this.TargetModel.ToString());
                    }
                }

                if (ProductModelHistory.ShouldTrackMixedDrawerConfiguration(this.TargetModel))
                {
                    this.TrackEvent("MixedDriveSystemUsed", this.TargetModel.ToString());
                }
            }
            catch (Exception exception)
            {
                // Analytics failures are reported, but OnConfirm still goes on to the base
                // confirm.
                this.OnException(exception);
            }
        }

        protected void TrackEvent(string action, string label)
        {
            if (this._Analytics != null)
            {
                // All events share one fixed category string.
                this._Analytics.TrackEvent("StoreOnce", action, label);
            }
        }

        #endregion Protected interface

        #region Privates

        /// <summary>
        /// Stays false until the first OnNotificationChanged finishes, so slot changes before then
        /// trigger no validation.
        /// </summary>
        private bool _EnableCardValidation = false;

        /// <summary>Number of kits per drawer</summary>
        private const int KITS_PER_DRAWER = 6;
        private bool _CardOrderIsProper = true;
        private string _CardValidationText = string.Empty;
        private string _CardValidationTip = string.Empty;

        #endregion
    }
}

/*
 * Configures a storage system in a dialog. The user picks a catalog model, a drive type and a
 * count of capacity kits, and these choices build a ProductModel whose drawers and kits match
 * them, along with a list of view items for display. Each selection setter passes SetProperty a
 * callback that leads to clearing and rebuilding TargetModel's drawers. Throughput is then
 * recomputed for the notification's scenario and for each emulation. A SystemEditNotification's
 * existing product preselects the matching model, drive type and kit count, and confirming writes
 * TargetModel back into that notification.
 */
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreOnce.Notifications;
using VallaNo.ServiceModel;
using VallaNo.Modules.StoreOnce.Properties;
using VallaNo.Data;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
   public class SystemViewModel :
      ConfigurationViewModel
   {
      #region Constructor

      public SystemViewModel( IMessageBoxService messageBoxService )
         : base( messageBoxService )
      { }

      #endregion

      #region ConfigurationViewModel implementation

      /// <summary>
      /// Reloads every selection list when a new notification arrives, then applies the edited
      /// product's values on top of the defaults.
      /// </summary>
      protected override void OnNotificationChanged()
      {
         base.OnNotificationChanged();

         DriveTypes = new ObservableCollection<DriveType>( DataModel.Current.DriveTypes );
         SelectedDriveType = _DriveTypes.Count > 0 ? _DriveTypes[ 0 ] : null;

         var queryResult = DataRepository.Instance.QueryProducts( CatalogProductKinds.Model );
         if ( queryResult.Succeeded == true )
         {
            Models = new ObservableCollection<CatalogProduct>( queryResult.Items );
            // Choosing the first model goes through SelectedModel's callback, which resets drive
            // types, kit limits, kit count and TargetModel for that model.
            SelectedModel = _Models.Count > 0 ? _Models[ 0 ] : null;
         }

         if ( Notification is SystemEditNotification )
         {
            var notification = (SystemEditNotification)Notification;

            if ( notification.Product != null )
            {
               // Matches by SKU ignoring case and only among Model products; if nothing matches,
               // the first model chosen above stays selected.
               var existingModel = ( from item in DataModel.Current.CatalogProducts
                                     where
                                        string.Compare( item.SKU, notification.Product.SKU, true ) == 0 &&
                                        item.Kind == CatalogProductKinds.Model
                                     select item ).FirstOrDefault();

               if ( existingModel != null )
               {
                  SelectedModel = existingModel;
               }

               // These are applied after the model selection because that selection's callback
               // overwrites the drive type and kit count with the model's defaults.
               SelectedDriveType = DataRepository.Instance.GetProductDriveType( notification.Product );
               CapacityKitCount = (uint)notification.Product.TotalCapacityKits;
            }

            // The metrics collection has no setter, so the same instance is cleared and refilled.
            // It is filled before UpdateThroughput so that every entry gets a rate.
            EmulationPerformanceMetrics.Clear();
            EmulationPerformanceMetrics.Add( new EmulationPerformanceMetric( TargetEmulation.CLB_High, UIStrings.CatalystHighBand_Abbreviated ) );
            EmulationPerformanceMetrics.Add( new EmulationPerformanceMetric( TargetEmulation.CLB_Low, UIStrings.CatalystLowBand_Abbreviated ) );
            EmulationPerformanceMetrics.Add( new EmulationPerformanceMetric( TargetEmulation.CIFS, UIStrings.NAS_CIFS ) );
            EmulationPerformanceMetrics.Add( new EmulationPerformanceMetric( TargetEmulation.NFS, UIStrings.NAS_NFS ) );
            EmulationPerformanceMetrics.Add( new EmulationPerformanceMetric( TargetEmulation.VTL, UIStrings.VTL_Abbreviated ) );

            UpdateThroughput();
         }
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Adds one to the raw count for each drawer flagged TreatDrawersAsFirstKit; for example, a
      /// raw count of 5 with two such drawers gives 7.
      /// </summary>
      private uint ExpandToLocalKitCount( ProductModel model, int rawKitcount )
      {
         return (uint)( rawKitcount + model.Drawers.Where( drawer => drawer.TreatDrawersAsFirstKit ).Count() );
      }

      #endregion

      #region Public Properties

      /// <summary>
      /// Like the other collection properties, this one creates an empty collection on first read,
      /// so bindings never see null.
      /// </summary>
      public ObservableCollection<CatalogProduct> Models
      {
         get
         {
            if ( _Models == null )
            {
               _Models = new ObservableCollection<CatalogProduct>();
            }

            return _Models;
         }
         set { SetProperty( ref _Models, value ); }
      }

      /// <summary>
      /// Replaced when the model changes, but its drawers are rebuilt in place when the kit count
      /// or drive type changes.
      /// </summary>
      public ProductModel TargetModel
      {
         get { return _TargetModel; }
         set { SetProperty( ref _TargetModel, value ); }
      }

      public CatalogProduct SelectedModel
      {
         get { return _SelectedProduct; }
         set { SetProperty( ref _SelectedProduct, value, OnSelectedModelChanged ); }
      }

      public ObservableCollection<DriveType> DriveTypes
      {
         get
         {
            if ( _DriveTypes == null )
            {
               _DriveTypes = new ObservableCollection<DriveType>();
            }

            return _DriveTypes;
         }
         set { SetProperty( ref _DriveTypes, value ); }
      }

      public DriveType SelectedDriveType
      {
         get { return _SelectedDriveType; }
         set { SetProperty( ref _SelectedDriveType, value, OnDriveSizeChanged ); }
      }

      public uint MaxCapacityKits
      {
         get { return _MaxCapacityKits; }
         set { SetProperty( ref _MaxCapacityKits, value ); }
      }

      public uint MinCapacityKits
      {
         get { return _MinCapacityKits; }
         set { SetProperty( ref _MinCapacityKits, value ); }
      }

      public uint CapacityKitCount
      {
         get { return _CapacityKitCount; }
         set { SetProperty( ref _CapacityKitCount, value, OnCapacityKitCountChanged ); }
      }

      public ObservableCollection<SystemViewItem> ExpansionItems
      {
         get
         {
            if ( _ExpansionItems == null )
            {
               _ExpansionItems = new ObservableCollection<SystemViewItem>();
            }

            return _ExpansionItems;
         }
         set { SetProperty( ref _ExpansionItems, value ); }
      }

      public ObservableCollection<EmulationPerformanceMetric> EmulationPerformanceMetrics
      {
         get
         {
            if ( _EmulationPerformanceMetrics == null )
            {
               _EmulationPerformanceMetrics = new ObservableCollection<EmulationPerformanceMetric>();
            }

            return _EmulationPerformanceMetrics;
         }
      }

      #endregion

      #region Private Event Handlers

      /// <summary>
      /// With no model, the kit range and count drop to zero and TargetModel becomes an empty
      /// ProductModel.
      /// </summary>
      private void OnSelectedModelChanged()
      {
         if ( SelectedModel == null )
         {
            MaxCapacityKits = 0;
            CapacityKitCount = 0;
            TargetModel = new ProductModel();
            return;
         }

         DriveTypes = new ObservableCollection<DriveType>( DataRepository.Instance.GetDriveTypes( SelectedModel ) );
         SelectedDriveType = DriveTypes.Count > 0 ? DriveTypes[ 0 ] : null;

         // Counts the non-model products that may sit under this model and must appear at least
         // once. Any such product makes at least one kit mandatory.
         var capacityKitCount = ( from item in DataModel.Current.CatalogProducts where item.Kind != CatalogProductKinds.Model && item.IsValidChildOf( SelectedModel ) && item.MinInstances != 0 select item ).Count();
         MinCapacityKits = (uint)( capacityKitCount > 0 ? 1 : 0 );
         MaxCapacityKits = SelectedModel.MaxKits;

         TargetModel = new ProductModel( SelectedModel );

         // Starts at the minimum unless the model allows fewer kits than that. For example, a
         // minimum of 1 with MaxKits 0 gives a count of 0.
         if ( MaxCapacityKits >= MinCapacityKits )
         {
            CapacityKitCount = MinCapacityKits;
         }
         else
         {
            CapacityKitCount = MaxCapacityKits;
         }

         // Called directly so the new TargetModel gets its drawers whether or not the count setter
         // above ran its callback.
         OnCapacityKitCountChanged();
         UpdateThroughput();
      }

      private void OnCapacityKitCountChanged()
      {
         // Without a TargetModel there is nothing to rebuild, so the view items and drawers are
         // left as they are.
         if ( TargetModel == null)
         {
            return;
         }

         ExpansionItems.Clear();
         TargetModel.Drawers.Clear();

         if ( SelectedDriveType != null )
         {
            // Looks for drawer products that fit this model and whose drive size equals the
            // selected drive type's scaled size. If none are found, kits are placed straight into
            // a NullDrawer below.
            var drawers = DataModel.Current.CatalogProducts.Where( item => item.Kind == CatalogProductKinds.Drawer && item.IsValidChildOf( SelectedModel ) && item.DriveSize == SelectedDriveType.Size.GetScaledValue() );
            if ( drawers.Count() > 0 )
            {
               // Ceiling division by KITS_PER_DRAWER: 14 kits give 2 full drawers plus 1 for the
               // remainder, so 3. A count of 0 gives no drawers, so FillDrawer never sees a zero
               // count.
               var drawerCount = ( CapacityKitCount / KITS_PER_DRAWER ) + ( ( CapacityKitCount % KITS_PER_DRAWER ) == 0 ? 0 : 1 );
               for ( uint ix = 0 ; ix < drawerCount ; ix++ )
               {
                  // Every drawer uses the first matching drawer product.
                  var drawerProduct = drawers.FirstOrDefault();

                  var drawerViewItem = new SystemViewItem( drawerProduct.SKU, drawerProduct.Name, drawerProduct.ImageUri );
                  ExpansionItems.Add( drawerViewItem );

                  var drawer = new Drawer( drawerProduct );
                  TargetModel.Drawers.Add( drawer );

                  // Remainder kits go in the last drawer.
                  var lastDrawer = ix == drawerCount - 1;
                  FillDrawer( drawer, lastDrawer );
               }
            }
            else
            {
               // Without drawer products, the whole count goes into a single CapacityKit inside
               // one NullDrawer.
               var kitProduct = ( from item in DataModel.Current.CatalogProducts where item.Kind == CatalogProductKinds.Kit && item.IsValidChildOf( SelectedModel ) && item.DriveSize == SelectedDriveType.Size.GetScaledValue() select item ).FirstOrDefault();
               if ( kitProduct != null && CapacityKitCount > 0)
               {
                  var capacityDrawer = new NullDrawer();
                  TargetModel.Drawers.Add( capacityDrawer );

                  capacityDrawer.Kits.Add( new CapacityKit( kitProduct, CapacityKitCount ) );

                  // Kit view items are only shown, one per kit, when the kit image is a PNG; the
                  // kit is added to the model either way.
                  if ( kitProduct.ImageUri.ToString().EndsWith( ".png", StringComparison.CurrentCultureIgnoreCase ) )
                  {
                     for ( uint ix = 0 ; ix < CapacityKitCount ; ix++ )
                     {
                        var capacityKitViewItem = new SystemViewItem( kitProduct.SKU, kitProduct.Name, kitProduct.ImageUri );
                        ExpansionItems.Add( capacityKitViewItem );
                     }
                  }
               }
            }
         }

         UpdateThroughput();
         // The TargetModel reference did not change, only its contents, so the change is raised
         // explicitly for bindings to refresh.
         RaisePropertyChanged( nameof( TargetModel ) );
      }
      
      private void UpdateThroughput()
      {
         // Nothing is recomputed without a TargetModel, an edit notification and its scenario, so
         // earlier rates stay in place.
         if ( TargetModel != null && Notification is SystemEditNotification )
         {
            var notification = (SystemEditNotification)Notification;
            if ( notification.Scenario != null )
            {
               TargetModel.TransferRate = DataRepository.Instance.GetProductThroughput( TargetModel, notification.Scenario );
               foreach ( var metric in EmulationPerformanceMetrics )
               {
                  metric.TransferRate = DataRepository.Instance.GetProductThroughput( TargetModel, metric.Emulation );
               }
            }
         }
      }

      /// <summary>
      /// Adds to the drawer one CapacityKit built from the first kit product that fits this drawer
      /// and drive size, or nothing if no such kit exists.
      /// </summary>
      private void FillDrawer( Drawer drawer, bool lastDrawer )
      {
         if ( SelectedDriveType != null )
         {
            var kits = DataModel.Current.CatalogProducts.Where( item => item.Kind == CatalogProductKinds.Kit && item.IsValidChildOf( drawer.SKU ) && item.DriveSize == SelectedDriveType.Size.GetScaledValue() );
            if ( kits != null && kits.Count() > 0)
            {
               var kit = kits.FirstOrDefault();
               if ( kit != null )
               {
                  // Drawers other than the last are filled to the kit's MaxInstances.
                  uint kitCount = kit.MaxInstances;
                  if ( lastDrawer )
                  {
                     // Gives the number of kits in the last drawer, from 1 to KITS_PER_DRAWER. For
                     // example, 14 gives 13 % 6 + 1 = 2 and 12 gives 6. A drawer that counts as a
                     // kit takes one of these slots.
                     var trimCount = ( CapacityKitCount - 1 ) % KITS_PER_DRAWER + 1;
                     if ( drawer.TreatDrawersAsFirstKit )
                     {
                        trimCount--;
                     }
                     // trimCount is unsigned, so this test catches only zero. Otherwise the count
                     // is reduced modulo MaxInstances, with an exact multiple giving MaxInstances;
                     // for example, trimCount 6 with MaxInstances 5 gives 1.
                     kitCount = trimCount <= 0 ? 0 : ( trimCount % kit.MaxInstances == 0 ? kit.MaxInstances : trimCount % kit.MaxInstances );
                  }

                  if ( kitCount > 0 )
                  {
                     var capacityKit = new CapacityKit( kit, kitCount );
                     drawer.Kits.Add( capacityKit ); // Assign the capacity kit into the drawer.
                  }
               }
            }
         }
      }
      
      /// <summary>
      /// Drawer and kit products are chosen by drive size, so a new drive type needs the same
      /// rebuild as a new count.
      /// </summary>
      private void OnDriveSizeChanged()
      {
         OnCapacityKitCountChanged();
      }

      /// <summary>
      /// Hands the configured TargetModel to the caller through the edit notification before the
      /// base confirmation runs.
      /// </summary>
      protected override bool OnConfirm()
      {
         if ( Notification is SystemEditNotification )
         {
            ( (SystemEditNotification)Notification ).Product = TargetModel;
         }

         return base.OnConfirm();
      }

      /// <summary>
      /// Leaves the notification's product untouched.
      /// </summary>
      protected override bool OnCancel()
      {
         return base.OnCancel();
      }

      #endregion

      #region Constants

      /// <summary>
      /// Used both for the drawer count and for the number of kits in the last drawer.
      /// </summary>
      private const int KITS_PER_DRAWER = 6;

      #endregion

      #region Private Fields

      private ObservableCollection<CatalogProduct> _Models;
      /// <summary>
      /// Backing field for SelectedModel.
      /// </summary>
      private CatalogProduct _SelectedProduct;
      private ProductModel _TargetModel;
      private ObservableCollection<DriveType> _DriveTypes;
      private DriveType _SelectedDriveType;
      private uint _MinCapacityKits;
      private uint _MaxCapacityKits;
      private uint _CapacityKitCount;
      private ObservableCollection<EmulationPerformanceMetric> _EmulationPerformanceMetrics;
      private ObservableCollection<SystemViewItem> _ExpansionItems;

      #endregion
   }
}

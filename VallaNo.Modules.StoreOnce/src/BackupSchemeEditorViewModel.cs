/*
 * Drives an editor for data retention schemes that is filled by an "EditBackupScheme" broadcast
 * carrying a DataRetentionSchemeEdict. OnObjectReceived rebuilds Items: first a cloned,
 * user-defined copy of the passed scheme, then the schemes stored locally through DataRepository.
 * It also derives AllowedModels from the edict's application and emulation. Commit writes the
 * user-defined entries back and broadcasts "EndBackupSchemeEdit" with the selected scheme; cancel
 * broadcasts the same message with null. DataRetentionSchemeModel wraps each scheme with an
 * optional label and forwards its DisplayName changes to bindings.
 */
using VallaNo.ComponentModel;
using VallaNo.Dialogs;
using VallaNo.Modules.StoreOnce.Properties;
using VallaNo.Services;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using VallaNo.Windows.Controls;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GuiLabs.Undo;
using System.Windows;
using Prism.Commands;
using VallaNo.Infrastructure;
using VallaNo.Data;
using System.Windows.Media.Effects;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class BackupSchemeEditorViewModel : ViewModel
    {
        ObservableCollection<DataRetentionSchemeModel> _Items = null;
        DataRetentionSchemeModel _SelectedItem = null;
        DelegateCommand _CommitCommand = null;
        DelegateCommand _CancelCommand = null;
        DelegateCommand _RemoveScheduleCommand = null;
        /// <summary>
        /// Starts with all three model flags. It is replaced only when an edit request carries an
        /// edict and the model query does not throw.
        /// </summary>
        DataRetentionModelFlags _AllowedModels = DataRetentionModelFlags.CloudDirect | DataRetentionModelFlags.VTLOnly | DataRetentionModelFlags.VFC;

        public BackupSchemeEditorViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade loggerFacade, IDialogService dialogService, IMessageBoxService messageBoxService, [Unity.Dependency(nameof(StoreOnceModule))] ActionManager actionManager, DataRepository repository, IGlobalSettingService settingsService)
            : base(unityContainer, regionManager, eventAggregator, loggerFacade, dialogService, messageBoxService, actionManager, settingsService)
        {
            // Subscribes to the request that OnObjectReceived handles; without it the editor is
            // never populated.
            BroadcastService.RegisterReceiver("EditBackupScheme", this);
            Items.Clear();
        }

        public System.Collections.ObjectModel.ObservableCollection<DataRetentionSchemeModel> Items
        {
            get
            {
                if (_Items == null)
                {
                    _Items = new ObservableCollection<DataRetentionSchemeModel>();
                }

                return _Items;
            }
        }

        public DataRetentionSchemeModel SelectedItem
        {
            get
            {
                return _SelectedItem;
            }
            set
            {
                // OnItemSelected is passed as the callback so the Commit and Remove commands
                // re-evaluate whether they can run for the new selection.
                SetProperty(ref _SelectedItem, value, OnItemSelected);
            }
        }

        void OnItemSelected()
        {
            CommitCommand.RaiseCanExecuteChanged();
            RemoveScheduleCommand.RaiseCanExecuteChanged();
        }

        public DataRetentionModelFlags AllowedModels
        {
            get { return _AllowedModels; }
            set
            {
                SetProperty(ref _AllowedModels, value);
            }
        }

        public DelegateCommand CommitCommand
        {
            get
            {
                if (_CommitCommand == null)
                {
                    _CommitCommand = new DelegateCommand(OnSaveScheme, CanSaveScheme);
                }

                return _CommitCommand;
            }
        }

        public DelegateCommand CancelCommand
        {
            get
            {
                if (_CancelCommand == null)
                {
                    _CancelCommand = new DelegateCommand(OnCloseEditor, CanCloseEditor);
                }

                return _CancelCommand;
            }
        }

        public DelegateCommand RemoveScheduleCommand
        {
            get
            {
                if (_RemoveScheduleCommand == null)
                {
                    _RemoveScheduleCommand = new DelegateCommand(OnRemoveSchedule, CanRemoveSchedule);
                }

                return _RemoveScheduleCommand;
            }
        }

        void OnSaveScheme()
        {
            // Does nothing without a selected scheme. A failed write keeps the editor open and
            // shows the error text instead of ending the edit.
            if (SelectedItem != null && SelectedItem.Item != null)
            {
                var result = StoreSchedules();
                if (result.Succeeded)
                {
                    BroadcastService.Send("EndBackupSchemeEdit", SelectedItem.Item);
                }
                else
                {                        
                    MessageBoxService.Show(UIStrings.Error, result.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// Collects only entries whose scheme is flagged IsUserDefined, such as the custom clone
        /// made in OnObjectReceived, and hands the whole list to WriteLocalSchemes in one call. Any
        /// exception is turned into a failed ServiceResult, so callers see errors only through the
        /// result.
        /// </summary>
        private ServiceModel.ServiceResult StoreSchedules()
        {
            ServiceModel.ServiceResult result = ServiceModel.ServiceResult.Success;
            try
            {
                List<DataRetentionScheme> scheduleList = new List<DataRetentionScheme>();
                foreach (var item in Items)
                {
                    if (item.Item.IsUserDefined)
                    {
                        scheduleList.Add(item.Item);
                    }
                }

                result = DataRepository.Instance.WriteLocalSchemes(scheduleList);

            }
            catch (Exception ex)
            {
                result = ServiceModel.ServiceResult.FromException(ex);
            }

            return result;
        }

        void OnRemoveSchedule()
        {
            // Only user-defined entries can be removed, matching CanRemoveSchedule. With two or
            // more entries the user must confirm; with a single entry a warning is shown instead,
            // so this command never empties the list.
            if (SelectedItem != null && SelectedItem.Item != null && SelectedItem.Item.IsUserDefined)
            {
                if (Items.Count > 1)
                {
                    var userSelection = MessageBoxService.Show(UIStrings.ConfirmRemove,
                        UIStrings.Confirm_Schedule_Removal_Format, MessageBoxButtons.YesNo, MessageBoxImage.Question);
                    if (userSelection != InteractionResult.Yes)
                        return;

                    Items.Remove(SelectedItem);
                    // Selection moves to the first remaining entry, which re-evaluates both
                    // commands, before the shortened list is written back.
                    SelectedItem = Items.Count > 0 ? Items[0] : null;
                    StoreSchedules();
                }
                else
                {
                    MessageBoxService.Show(UIStrings.Warning,
                        UIStrings.Error_Last_Schedule_Cannot_Be_Deleted,
                        MessageBoxButtons.OK, MessageBoxImage.Warning);
                }
            }
        }

        private bool CanRemoveSchedule()
        {
            return (SelectedItem != null && SelectedItem.Item != null && SelectedItem.Item.IsUserDefined);
        }

        bool CanSaveScheme()
        {
            return SelectedItem != null;
        }

        void OnCloseEditor()
        {
            // Null is the payload here, which lets receivers tell a cancel apart from a commit
            // that carries the chosen scheme.
            BroadcastService.Send("EndBackupSchemeEdit", null);
        }

        bool CanCloseEditor()
        {
            return true;
        }

        public override void OnObjectReceived(string context, object data)
        {
            base.OnObjectReceived(context, data);

            if (context == "EditBackupScheme")
            {
                DataRetentionScheme userScheme = null;
                // Clearing first makes each request replace the previous list rather than append
                // to it.
                Items.Clear();
                if (data != null)
                {
                    // A non-null payload must be a DataRetentionSchemeEdict; otherwise the
                    // explicit cast throws.
                    DataRetentionSchemeEdict objectData = (DataRetentionSchemeEdict)data;
                    if (objectData != null)
                    {
                        if (objectData.Scheme != null)
                        {
                            // Cloning means edits made here change the copy, not the scheme object
                            // inside the edict. The IsUserDefined flag makes StoreSchedules
                            // include it.
                            userScheme = objectData.Scheme.Clone();
                            userScheme.IsUserDefined = true;
                            Items.Add(new DataRetentionSchemeModel(UIStrings.Custom, userScheme));
                        }

                        FormulateAllowedModels(objectData.Application, objectData.TargetEmulation);
                    }
                }

                // Stored schemes are appended after the custom entry, and InsertScheme skips any
                // whose text matches an entry already present. A failed read leaves only the
                // custom entry, if there is one.
                var schemas = DataRepository.Instance.ReadLocalSchemes();
                if (schemas.Succeeded)
                {
                    foreach (var item in schemas.Items)
                    {
                        InsertScheme(item);
                    }                        
                }

                if (Items.Count > 0)
                {
                    // Selects the entry whose scheme equals the clone, normally the Custom entry
                    // added first, falling back to the first entry. With an empty list the
                    // previous selection is left as it was.
                    if (userScheme != null)
                    {
                        var existing = Items.Where(checkItem => checkItem.Item.Equals(userScheme)).FirstOrDefault();
                        SelectedItem = existing != null ? existing : Items[0];
                    }
                    else
                    {
                        SelectedItem = Items[0];
                    }
                }
            }
        }

        /// <summary>
        /// Maps each model returned by QuerySchemeModels to its flag: Cloud to CloudDirect, and
        /// VTLOnly and VFC to their namesakes. For example, {Cloud, VFC} gives CloudDirect | VFC. A
        /// failed query yields None, while an exception leaves the previous AllowedModels in place.
        /// </summary>
        void FormulateAllowedModels(BackupApplications application, TargetEmulation emulation)
        {
            ListResult<DataRetentionSchemeModels> result = ListResult<DataRetentionSchemeModels>.Success;
            try
            {
                result = DataRepository.Instance.QuerySchemeModels(application, emulation);
                DataRetentionModelFlags flags = DataRetentionModelFlags.None;
                if (result.Succeeded)
                {
                    foreach (var item in result.Items)
                    {
                        if (item == DataRetentionSchemeModels.Cloud)
                            flags |= DataRetentionModelFlags.CloudDirect;
                        if (item == DataRetentionSchemeModels.VTLOnly)
                            flags |= DataRetentionModelFlags.VTLOnly;
                        if (item == DataRetentionSchemeModels.VFC)
                            flags |= DataRetentionModelFlags.VFC;
                    }
                }

                AllowedModels = flags;
            }
            catch (Exception ex)
            {
                result = ListResult<DataRetentionSchemeModels>.FromException(ex);
            }
        }

        /// <summary>
        /// Duplicates are found by comparing ToString text, not object identity, so distinct
        /// schemes that print the same appear once. The new entry has an empty name, so its
        /// DisplayName is just the scheme text.
        /// </summary>
        void InsertScheme(DataRetentionScheme scheme)
        {            
            var existing = (from checkItem in Items
                            where checkItem.Item.ToString() == scheme.ToString()
                            select checkItem).FirstOrDefault();
            if (existing == null)
            {
                Items.Add(new DataRetentionSchemeModel(String.Empty, scheme));
            }
        }
    }

    public class DataRetentionSchemeModel : Bindable
    {
        string _Name = null;
        DataRetentionScheme _Item = null;

        public DataRetentionSchemeModel()
        {

        }

        public DataRetentionSchemeModel(string name, DataRetentionScheme scheme)
        {
            Name = name;
            Item = scheme;
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                SetProperty(ref _Name, value);
            }
        }

        public DataRetentionScheme Item
        {
            get
            {
                return _Item;
            }
            set
            {
                if (_Item != value)
                {
                    // Moves the PropertyChanged subscription from the old scheme to the new one,
                    // so a replaced scheme no longer raises notifications on this wrapper.
                    if (_Item != null)
                    {
                        _Item.PropertyChanged -= OnItemPropertyChanged;
                    }

                    SetProperty(ref _Item, value);

                    if (_Item != null)
                    {
                        _Item.PropertyChanged += OnItemPropertyChanged;
                    }
                }
            }
        }

        void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Re-raises only when the scheme reports a property named DisplayName, so bindings
            // refresh the combined label.
            if (e.PropertyName== (nameof(DisplayName)))            
                RaisePropertyChanged(nameof(DisplayName));            
        }

        public string DisplayName
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// For example, Name "Custom" with a scheme printing "X" gives "Custom (X)". An empty Name
        /// gives "X", and an empty Name with no scheme gives "Empty Scheme".
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(Name))
            {
                if (Item == null)
                    return "Empty Scheme";
                else
                    return Item.ToString();
            }

            string result = Name;
            if (Item != null)
            {
                result += String.Format(" ({0})", Item.ToString());
            }

            return result;
        }
    }
    
}

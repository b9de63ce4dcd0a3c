/*
 * Hosts a list of CheckListItem containers in which an item flagged exclusive cannot stay checked
 * alongside others. PrepareContainerForItemOverride wires up each container: it gets a Click
 * handler, a back reference to this list, and optional bindings of IsChecked and IsExclusive to
 * paths on the data item. Checked, Unchecked and IsExclusive changes on an item call back into
 * SyncExclusives, which unchecks conflicting items. A click then raises CheckStateChanged,
 * ItemChecked and the two commands, in that order, and OnApplyTemplate runs one reconciling pass
 * over the initial state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace VallaNo.Windows.Controls
{
  public class CheckListBox : ItemsControl<CheckListItem>
  {
    public static readonly DependencyProperty CheckStateChangedCommandProperty = RegisterProperty<ICommand, CheckListBox>("CheckStateChangedCommand", null);
    public static readonly DependencyProperty ItemCheckedCommandProperty = RegisterProperty<ICommand, CheckListBox>("ItemCheckedCommand", null);
    /// <summary>
    /// Both paths are resolved against each container's DataContext; an empty string means no
    /// binding is made.
    /// </summary>
    public static readonly DependencyProperty IsCheckedPathProperty = RegisterProperty<string, CheckListBox>("IsCheckedPath", string.Empty);
    public static readonly DependencyProperty IsExclusivePathProperty = RegisterProperty<string, CheckListBox>("IsExclusivePath", string.Empty);

    public event EventHandler CheckStateChanged;
    public event RoutedPropertyChangedEventHandler<bool?> ItemChecked;

    public CheckListBox()
    {
      DefaultStyleKey = typeof(CheckListBox);
    }

    public ICommand CheckStateChangedCommand
    {
      get { return (ICommand)GetValue(CheckStateChangedCommandProperty); }
      set { SetValue(CheckStateChangedCommandProperty, value); }
    }

    public ICommand ItemCheckedCommand
    {
      get { return (ICommand)GetValue(ItemCheckedCommandProperty); }
      set { SetValue(ItemCheckedCommandProperty, value); }
    }

    public string IsCheckedPath
    {
      get { return (string)GetValue(IsCheckedPathProperty); }
      set { SetValue(IsCheckedPathProperty, value); }
    }

    public string IsExclusivePath
    {
      get { return (string)GetValue(IsExclusivePathProperty); }
      set { SetValue(IsExclusivePathProperty, value); }
    }
    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
      base.PrepareContainerForItemOverride(element, item);

      if (element is CheckListItem)
      {
        var checkListItem = (CheckListItem)element;
        checkListItem.Click += OnItemClicked;
        // Set before the bindings below, so values they deliver already reach SyncExclusives
        // through the item's change handlers.
        checkListItem.ParentList = this;

        if (!string.IsNullOrEmpty(IsCheckedPath))
        {
          var binding = new Binding(IsCheckedPath);
          // TwoWay, so a click writes the new check state back to the data item.
          binding.Mode = BindingMode.TwoWay;

          checkListItem.SetBinding(CheckListItem.IsCheckedProperty, binding);          
        }

        if (!string.IsNullOrEmpty(IsExclusivePath))
        {
          var binding = new Binding(IsExclusivePath);
          binding.Mode = BindingMode.OneWay;

          checkListItem.SetBinding(CheckListItem.IsExclusiveProperty, binding);
        }
      }
    }

    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {      
      base.ClearContainerForItemOverride(element, item);
      if (element is CheckListItem)
      {
        var checkListItem = (CheckListItem)element;
        // Pairs with the subscription in PrepareContainerForItemOverride, so a container prepared
        // again does not raise OnItemClicked twice.
        checkListItem.Click -= OnItemClicked;
      }
    }

    protected virtual void OnItemClicked(object sender, RoutedEventArgs e)
    {      
      if (sender is CheckListItem)
      {
        // By the time Click fires, the toggle has already changed IsChecked and SyncExclusives has
        // run, so handlers see the reconciled state.
        var item = (CheckListItem)sender;
        
        if (CheckStateChanged != null)
        {
          CheckStateChanged(this, EventArgs.Empty);
        }
 
        if(ItemChecked != null)
        {
          var eArgs = new RoutedPropertyChangedEventArgs<bool?>(item.IsChecked, item.IsChecked);
          ItemChecked(sender, eArgs);
        }

        // The commands run after both events and receive the item's DataContext. An exception from
        // either one goes to ErrorManager.Publish instead of propagating, so the second command
        // still runs.
        InvokeCheckStateChangeCommand(item);
        InvokeItemCheckedCommand(item);
      }
    }

    protected virtual void InvokeCheckStateChangeCommand(CheckListItem item)
    {
      try
      {
        if (CheckStateChangedCommand != null && CheckStateChangedCommand.CanExecute(item.DataContext))
        {
          CheckStateChangedCommand.Execute(item.DataContext);
        }
      }
      catch (Exception ex)
      {
        ErrorManager.Publish(ex);
      }
    }

    protected virtual void InvokeItemCheckedCommand(CheckListItem item)
    {
      try
      {
        if (ItemCheckedCommand != null && ItemCheckedCommand.CanExecute(item.DataContext))
        {
          ItemCheckedCommand.Execute(item.DataContext);
        }
      }
      catch (Exception ex)
      {
        ErrorManager.Publish(ex);
      }
    }

    internal void OnItemIsExclusiveChanged(CheckListItem item)
    {
      SyncExclusives(item);
    }

    internal void SyncExclusives(CheckListItem hintItem)
    {
      // A non-exclusive hint item is handled here. IsChecked is bool?, so an indeterminate item
      // counts as unchecked. Example: with None (exclusive, checked), A and B, checking A unchecks
      // None; later unchecking A leaves nothing checked, so None is checked again.
      if (hintItem != null && !hintItem.IsExclusive)
      {
        if (true == hintItem.IsChecked)
        {
          foreach (var item in VisualItems.Where(item => item.IsExclusive && true == item.IsChecked))
          {
            // Each assignment re-enters SyncExclusives through OnUnchecked with an unchecked
            // exclusive hint, which changes nothing.
            item.IsChecked = false;          
          }
        }
        else if (VisualItems.Where(item => true == item.IsChecked).Count() == 0)
        {
          var exclusive = VisualItems.Where(item => item.IsExclusive).FirstOrDefault();
          if (exclusive != null)
          {
            exclusive.IsChecked = true;
          }
        }
      }
      else
      {
        // With no hint, the checked exclusive item is chosen, otherwise the first exclusive one;
        // if the chosen item is unchecked, nothing changes.
        if (null == hintItem)
        {
          hintItem = VisualItems.Where(item => item.IsExclusive && true == item.IsChecked).FirstOrDefault();
          if (null == hintItem)
          {
            hintItem = VisualItems.Where(item => item.IsExclusive).FirstOrDefault();
          }
        }

        // A checked exclusive item unchecks every other checked item, exclusive or not.
        if (hintItem != null && hintItem.IsExclusive && true == hintItem.IsChecked)
        {
          foreach (var item in VisualItems)
          {
            if (item != hintItem && true == item.IsChecked)
            {
              item.IsChecked = false;
            }
          }
        }
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      SyncExclusives(null);
    }
  }
}

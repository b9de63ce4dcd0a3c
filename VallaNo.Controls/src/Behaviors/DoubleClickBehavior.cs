/*
 * Lets XAML bind an ICommand and an optional parameter to a control's MouseDoubleClick through two
 * attached properties. Setting either property on a Control hooks its double-click event. The
 * handler reads both properties from the clicked control at click time and runs the command if
 * CanExecute allows it. A static list records hooked controls so that a control is not hooked
 * twice, and Unloaded removes the control from that list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VallaNo.Windows.Behaviors
{
	/// <summary>
	/// Attaches a command to a non command property
	/// </summary>
	public static class DoubleClickBehavior
	{
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.RegisterAttached(
			"Command", typeof(ICommand), typeof(DoubleClickBehavior),
			new PropertyMetadata(null, OnAttachedPropertyChanged));

		public static readonly DependencyProperty CommandParameterProperty =
			DependencyProperty.RegisterAttached(
			"CommandParameter", typeof(object), typeof(DoubleClickBehavior),
			new PropertyMetadata(null, OnAttachedPropertyChanged));

		/// <summary>
		/// Shared by every control in the process. Membership here is what stops RegisterControl
		/// from attaching handlers again when the second property is set.
		/// </summary>
		private static List<Control> controls = new List<Control>();

		#region Getters and Setters
		public static ICommand GetCommand(DependencyObject obj)
		{
			return (ICommand)obj.GetValue(CommandProperty);
		}

		public static void SetCommand(DependencyObject obj, ICommand value)
		{
			obj.SetValue(CommandProperty, value);
		}

		public static object GetCommandParameter(DependencyObject obj)
		{
			return obj.GetValue(CommandParameterProperty);
		}

		public static void SetCommandParameter(DependencyObject obj, object value)
		{
			obj.SetValue(CommandParameterProperty, value);
		}
		#endregion

		/// <summary>
		/// Fires for both Command and CommandParameter. Objects that are not Controls keep the
		/// values but get no handler, so a double-click on them does nothing.
		/// </summary>
		private static void OnAttachedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (obj is Control)
			{
				RegisterControl((Control)obj);
			}
		}

		private static void RegisterControl(Control control)
		{
			if (!controls.Contains(control))
			{
				controls.Add(control);
				control.Unloaded += OnControlUnloaded;
				// Removing before adding keeps a single handler even if the control was
				// registered, unloaded and then registered again.
				control.MouseDoubleClick -= OnControlDoubleClicked;
				control.MouseDoubleClick += OnControlDoubleClicked;
			}
		}

		private static void OnControlUnloaded(object sender, RoutedEventArgs e)
		{
			if (sender is Control)
			{
				var control = (Control)sender;
				if (controls.Contains(control))
				{
					control.Unloaded -= OnControlUnloaded;
					controls.Remove(control);
				}
			}
		}

		private static void OnControlDoubleClicked(object sender, MouseButtonEventArgs e)
		{
			if (sender is DependencyObject)
			{
				DependencyObject obj = (DependencyObject)sender;
				// Read at click time, so rebinding Command or CommandParameter later takes effect
				// without registering again.
				var command = DoubleClickBehavior.GetCommand(obj);
				var parameter = DoubleClickBehavior.GetCommandParameter(obj);

				// Comparing with true treats a null command, whose result is null, as not
				// executable.
				if (true == command?.CanExecute(parameter))
				{
					command?.Execute(parameter);
				}
			}
		}
	}

}

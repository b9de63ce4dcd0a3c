/*
 * The floating visual that follows the pointer during a drag. CanDrop switches its template
 * between the "Drop" and "NoDrop" visual states, and CornerRadius defaults to 4 for the template
 * to use.
 */
using System.Windows;

namespace VallaNo.Windows.Controls
{
	public class DragMomento : ContentControl
	{
		#region Constructors
		public DragMomento()
			: base()
		{
			DefaultStyleKey = typeof(DragMomento);
		}
		#endregion

		#region Properties
		public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
		public bool CanDrop { get { return (bool)GetValue(CanDropProperty); } set { SetValue(CanDropProperty, value); } }
		#endregion

		#region Static instances
		public static readonly DependencyProperty CornerRadiusProperty = RegisterProperty<CornerRadius, DragMomento>("CornerRadius", new CornerRadius(4));
		public static readonly DependencyProperty CanDropProperty = RegisterProperty<bool, DragMomento>("CanDrop", false);
		#endregion

		#region Control property changed
		protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnDependencyPropertyChanged(e);
			if (e.Property == CanDropProperty)
			{
				OnCanDropChanged((bool)e.OldValue, (bool)e.NewValue);
			}
		}
		protected virtual void OnCanDropChanged(bool oldValue, bool newValue)
		{
			// The template needs states named "Drop" and "NoDrop"; this call does not animate a
			// transition.
			GoToState(newValue ? "Drop" : "NoDrop");
		}
		#endregion
	}
}

/*
 * Holds the one drag in progress in a static Current slot, which is set when a drag starts and
 * replaced when it ends. Each instance records the source element, format and payload, plus the
 * source's DataContext as it was when the instance was built. IsDragActive lets callers test for a
 * live drag without checking Current for null.
 */
using System.Windows;

namespace VallaNo.Windows.Behaviors
{
	public class DragOperationState
	{
		private static DragOperationState _Current;
		public  static DragOperationState  Current
		{
			get { return _Current; }
			internal set { _Current = value; }
		}
		/// <summary>
		/// False both when Current is null and when it holds an inactive instance such as Empty, so
		/// callers need no separate null check.
		/// </summary>
		public  static bool IsDragActive { get { return _Current != null && _Current.IsActive; } }

		public DragOperationState(FrameworkElement dragSource, string format, object data, DragDropEffects allowedEffects = DragDropEffects.All)
		{
			DragSource = dragSource;
			Format = format;
			Data = data;
			// Snapshot taken once at construction; a later DataContext change on the source does
			// not update SourceModel.
			SourceModel = dragSource?.DataContext;
			// A drag with null data or a null source starts inactive, so IsDragActive stays false
			// and CancelDrag and CompleteDrag skip it.
			IsActive = dragSource != null && data != null;
			AllowedEffects = allowedEffects;
		}

		public FrameworkElement DragSource { get; set; }
		public string    Format { get; set; }
		public object    Data { get; set; }
		public object    SourceModel { get; set; }
		public DragDropEffects AllowedEffects { get; set; }
		public bool      IsActive { get; set; }
		public object    TargetModel { get; set; }

		// -- Helpers
		public static DragOperationState Empty { get { return new DragOperationState(null, string.Empty, null); } }
	}
}

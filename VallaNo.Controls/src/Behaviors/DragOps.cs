/*
 * Uses attached properties to mark elements as drag sources or drop targets, and keeps them in
 * static sets that follow property changes and Loaded/Unloaded. Once a pressed left button moves a
 * source past the system drag distance, BeginDrag stores a new DragOperationState.Current and
 * hands the drag visual to the enclosing DragTrackingPanel. During the drag, QueryDrop walks the
 * targets in DropIndex order and returns the first enabled one under the mouse whose subject
 * matches. CompleteDrag, CancelDrag or CompleteDrop then notify the source, the target and their
 * models, and reset Current. When the application exits, the handlers are removed and both sets
 * are cleared.
 */
using VallaNo.Extensions;
using VallaNo.Reflection;
using VallaNo.Windows.Controls;
using VallaNo.Windows;
using VallaNo.Windows.Data;
using VallaNo.Windows.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VallaNo.Windows.Behaviors
{
	public class DragOps
	{
		public static readonly DependencyProperty IsDragSourceProperty =
			DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragOps), new PropertyMetadata(false, OnDependencyPropertyChanged));
		public static readonly DependencyProperty DragFormatProperty =
			DependencyProperty.RegisterAttached("DragFormat", typeof(string), typeof(DragOps), new PropertyMetadata(string.Empty, OnDependencyPropertyChanged));
		public static readonly DependencyProperty DragEffectsProperty =
			DependencyProperty.RegisterAttached("DragEffects", typeof(DragDropEffects), typeof(DragOps), new PropertyMetadata(DragDropEffects.All, OnDependencyPropertyChanged));
		public static readonly DependencyProperty DragOriginProperty =
			DependencyProperty.RegisterAttached("DragOrigin", typeof(Point), typeof(DragOps), new PropertyMetadata(new Point(0, 0), OnDependencyPropertyChanged));
		public static readonly DependencyProperty DragDataPathProperty =
			DependencyProperty.RegisterAttached("DragDataPath", typeof(string), typeof(DragOps), new PropertyMetadata(string.Empty, OnDependencyPropertyChanged));
		public static readonly DependencyProperty DragContentProperty =
			DependencyProperty.RegisterAttached("DragContent", typeof(object), typeof(DragOps), new PropertyMetadata(null, OnDependencyPropertyChanged));
		public static readonly DependencyProperty DragContentAdapterProperty =
			DependencyProperty.RegisterAttached("DragContentAdapter", typeof(IContentAdapter), typeof(DragOps), new PropertyMetadata(null, OnDependencyPropertyChanged));
		public static readonly DependencyProperty DropSubjectProperty =
			DependencyProperty.RegisterAttached("DropSubject", typeof(string), typeof(DragOps), new PropertyMetadata(string.Empty, OnDependencyPropertyChanged));
		public static readonly DependencyProperty DropSubjectTypeProperty =
			DependencyProperty.RegisterAttached("DropSubjectType", typeof(Type), typeof(DragOps), new PropertyMetadata(null, OnDependencyPropertyChanged));
		public static readonly DependencyProperty DropIndexProperty =
			DependencyProperty.RegisterAttached("DropIndex", typeof(int), typeof(DragOps), new PropertyMetadata(0, OnDependencyPropertyChanged));


		/// <summary>
		/// One shared callback for every property here; only these four react, the rest are plain
		/// storage read during a drag.
		/// </summary>
		private static void OnDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == DropSubjectProperty) OnDropSubjectChanged(obj, (string)e.OldValue, (string)e.NewValue);
			else if (e.Property == DropSubjectTypeProperty) OnDropSubjectTypeChanged(obj, (Type)e.OldValue, (Type)e.NewValue);
			else if (e.Property == IsDragSourceProperty) OnIsDragSourceChanged(obj, (bool)e.OldValue, (bool)e.NewValue);
			else if (e.Property == DropIndexProperty) SortTargets();
		}
		private static void OnIsDragSourceChanged(DependencyObject obj, bool oldValue, bool newValue)
		{
			// Clearing the flag reuses the unload path, which unhooks the handlers; the Loaded
			// handler it attaches re-registers only if the flag is true again by then.
			if (obj is FrameworkElement && newValue) RegisterSourceElement((FrameworkElement)obj);
			else if (obj is FrameworkElement) OnSourceElementUnloaded(obj, null);
		}
		/// <summary>
		/// Makes sure the Exit handler is attached once; Application.Current must exist when the
		/// first source or target registers.
		/// </summary>
		private static bool   ExitHooked = false;
		private static void   HookUnload()
		{
			if (!ExitHooked)
			{
				ExitHooked = true;
				Application.Current.Exit += OnApplicationExit;
			}
		}
		private static void   OnApplicationExit(object sender, System.Windows.ExitEventArgs e)
		{
			// Unhooks every mouse and Unloaded handler so the static sets stop holding element
			// references, then empties both sets.
			foreach (var fe in sourceElements)
			{
				fe.PreviewMouseDown -= OnPreviewElementMouseDown;
				fe.PreviewMouseMove -= OnPreviewElementMouseMove;
				fe.Unloaded         -= OnSourceElementUnloaded;
			}
			sourceElements.Clear();
			foreach (var fe in dropTargets)
				fe.Unloaded -= OnDropTargetUnloaded;
			dropTargets.Clear();
		}
		private static void   RegisterSourceElement(FrameworkElement element)
		{
			HookUnload();
			// The HashSet guard stops repeat calls from subscribing the handlers twice, which
			// would fire each mouse handler more than once.
			if (!sourceElements.Contains(element))
			{
				sourceElements.Add(element);
				element.PreviewMouseDown += OnPreviewElementMouseDown;
				element.PreviewMouseMove += OnPreviewElementMouseMove;
				element.Unloaded         += OnSourceElementUnloaded;
				Console.WriteLine($"DragOps.sourceElements={sourceElements.Count}");
			}
		}
		private static void   OnSourceElementUnloaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;
			if (fe != null && sourceElements.Contains(fe))
			{
				sourceElements.Remove(fe);
				fe.PreviewMouseDown -= OnPreviewElementMouseDown;
				fe.PreviewMouseMove -= OnPreviewElementMouseMove;
				fe.Unloaded         -= OnSourceElementUnloaded;
				// Removing before adding keeps a single Loaded subscription even if the element
				// unloads several times.
				fe.Loaded           -= OnSourceElementLoaded;
				fe.Loaded           += OnSourceElementLoaded;
				Console.WriteLine($"DragOps.sourceElements={sourceElements.Count}");
			}
		}
		private static void   OnSourceElementLoaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;
			if (fe == null) return;
			// One-shot handler: it detaches itself and re-registers only if IsDragSource is still
			// true when the element loads again.
			fe.Loaded -= OnSourceElementLoaded;
			if (GetIsDragSource(fe)) RegisterSourceElement(fe);
		}
		private static void   RegisterDropTarget(FrameworkElement element)
		{
			HookUnload();
			if (!dropTargets.Contains(element)) {
				dropTargets.Add(element);
				element.Unloaded += OnDropTargetUnloaded;

				// Every change to the target set rebuilds sortedTargets, so the priority order
				// never lags behind registration.
				SortTargets();   
			}
		}
		private static void   OnDropTargetUnloaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;
			if (fe != null && dropTargets.Contains(fe))
			{
				dropTargets.Remove(fe);
				fe.Unloaded         -= OnDropTargetUnloaded;
				fe.Loaded           -= OnDropTargetLoaded;
				fe.Loaded           += OnDropTargetLoaded;

				SortTargets();
				Trace.WriteLine($"OnDropTargetUnloaded: dropTargets.Count:{dropTargets.Count}");
			}
		}
		private static void   OnDropTargetLoaded(object sender, RoutedEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;
			if (fe == null) return;
			fe.Loaded -= OnDropTargetLoaded;
			// Re-registers when either matching rule is still set, mirroring the two change
			// callbacks that registered the element first.
			if (!string.IsNullOrEmpty(GetDropSubject(fe)) || GetDropSubjectType(fe) != null) RegisterDropTarget(fe);
		}

		private static HashSet<FrameworkElement> sourceElements = new HashSet<FrameworkElement>();
		private static HashSet<FrameworkElement> dropTargets    = new HashSet<FrameworkElement>();
		/// <summary>
		/// Copy of dropTargets ordered by DropIndex, and the order in which QueryDrop tests for a
		/// hit.
		/// </summary>
		private static List<FrameworkElement>    sortedTargets  = new List<FrameworkElement>();
		private static void                      SortTargets()
		{
			lock (sortedTargets)
			{
				// Builds a new list instead of sorting in place. OrderBy is ascending, so with
				// targets at DropIndex 2 and 0 overlapping under the mouse, the 0 target is tested
				// and chosen first.
				sortedTargets = new List<FrameworkElement>(dropTargets.OrderBy(x => GetDropIndex(x)));
			}
		}

		private static void   OnPreviewElementMouseDown(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;
			// Position relative to the window root; the move handler reads it in the same space,
			// so the two points can be compared directly.
			if (fe != null) SetDragOrigin(fe, e.GetPosition(null));
		}
		
		private static void   OnPreviewElementMouseMove(object sender, MouseEventArgs e)
		{
			FrameworkElement fe = sender as FrameworkElement;
			// Only a visible element with the left button held can start a drag from a mouse move.
			if (fe != null && fe.Visibility == Visibility.Visible && e.LeftButton == MouseButtonState.Pressed)
            {
                Point current = e.GetPosition(null);
				Point origin  = GetDragOrigin(fe);

				// For these list controls, moves in the rightmost 20 units never start a drag;
				// with ActualWidth 200, any X above 180 returns here.
				if (fe is CheckListBox || fe is Telerik.Windows.Controls.RadListBox || fe is ListBox)
                {
                    if (e.GetPosition(fe).X > (fe.ActualWidth - 20))
                        return;
                }

				// Either axis alone is enough: with a horizontal minimum of 4, a move of 5 units
				// in X starts the drag even with no Y change.
				if ((Math.Abs(current.X - origin.X) > SystemParameters.MinimumHorizontalDragDistance) ||
					(Math.Abs(current.Y - origin.Y) > SystemParameters.MinimumVerticalDragDistance))
				{
					// Binds to the DragDropEffects overload, which passes an empty format, so
					// BeginDrag falls back to DragFormat or the data's type name. Null data gives
					// an inactive state.
					BeginDrag(fe, GetDragData(fe), DragDropEffects.Copy | DragDropEffects.Move);
				}
			}
		}

		/// <summary>
		/// Resolves DragDataPath by reflection against the element itself, not its DataContext; an
		/// empty path yields null.
		/// </summary>
		private static object GetDragData(FrameworkElement element)
		{
			object data = null;
			if (element != null)
			{
				string path = GetDragDataPath(element);
				if (!string.IsNullOrEmpty(path))
					data = ReflectionUtility.GetValue(element, path);
			}
			return data;
		}

		private static void OnDropSubjectChanged(DependencyObject obj, string oldValue, string newValue)
		{
			if (obj is FrameworkElement)
			{
				var fe = (FrameworkElement)obj;
				// AllowDrop follows whichever of DropSubject or DropSubjectType changed last,
				// since each callback overwrites it. The element is registered even when the value
				// is cleared.
				fe.AllowDrop = !string.IsNullOrEmpty(newValue);
				RegisterDropTarget(fe);
			}
		}
		private static void OnDropSubjectTypeChanged(DependencyObject obj, Type oldValue, Type newValue)
		{
			if (obj is FrameworkElement)
			{
				var fe = (FrameworkElement)obj;
				fe.AllowDrop = default(Type) != newValue;
				RegisterDropTarget(fe);
			}
		}

		public static bool   GetIsDragSource(DependencyObject obj)                      { return (bool)obj.GetValue(IsDragSourceProperty); }
		/// <summary>
		/// Takes a string and converts it with Convert.ToBoolean, so "true" or "False" work in any
		/// case, null gives false, and any other text throws FormatException.
		/// </summary>
		public static void   SetIsDragSource(DependencyObject obj, string value)        { obj.SetValue(IsDragSourceProperty, Convert.ToBoolean(value)); }

		public static string GetDragFormat(DependencyObject obj)                        { return (string)obj.GetValue(DragFormatProperty); }
		public static void   SetDragFormat(DependencyObject obj, string value)          { obj.SetValue(DragFormatProperty, value); }

		public static DragDropEffects GetDragEffects(DependencyObject obj)              { return (DragDropEffects)obj.GetValue(DragEffectsProperty); }
		public static void            SetDragEffects(DependencyObject obj, DragDropEffects value) { obj.SetValue(DragEffectsProperty, value); }

		public static Point  GetDragOrigin(DependencyObject obj)                        { return (Point)obj.GetValue(DragOriginProperty); }
		public static void   SetDragOrigin(DependencyObject obj, Point value)           { obj.SetValue(DragOriginProperty, value); }

		public static string GetDragDataPath(DependencyObject obj)                      { return (string)obj.GetValue(DragDataPathProperty); }
		public static void   SetDragDataPath(DependencyObject obj, string value)        { obj.SetValue(DragDataPathProperty, value); }


		public static string GetDropSubject(DependencyObject obj)                       { return (string)obj.GetValue(DropSubjectProperty); }
		public static void   SetDropSubject(DependencyObject obj, string value)         { obj.SetValue(DropSubjectProperty, value); }

		public static Type   GetDropSubjectType(DependencyObject obj)                   { return (Type)obj.GetValue(DropSubjectTypeProperty); }
		public static void   SetDropSubjectType(DependencyObject obj, Type value)       { obj.SetValue(DropSubjectTypeProperty, value); }

		public static object GetDragContent(DependencyObject obj)                       { return obj.GetValue(DragContentProperty); }
		public static void   SetDragContent(DependencyObject obj, object value)         { obj.SetValue(DragContentProperty, value); }
		public static IContentAdapter GetDragContentAdapter(DependencyObject obj)       { return (IContentAdapter)obj.GetValue(DragContentAdapterProperty); }
		public static void            SetDragContentAdapter(DependencyObject obj, IContentAdapter value) { obj.SetValue(DragContentAdapterProperty, value); }

		public static int    GetDropIndex(DependencyObject obj)                         { return (int)obj.GetValue(DropIndexProperty); }
		public static void   SetDropIndex(DependencyObject obj, int value)             { obj.SetValue(DropIndexProperty, value); }

		/// <summary>
		/// Content falls back from the argument to DragContent, then to the adapter's output.
		/// Format falls back from the argument to DragFormat, then to the data type name. An
		/// invisible element returns without touching state, and a missing DragTrackingPanel
		/// ancestor throws.
		/// </summary>
		public static void BeginDrag(FrameworkElement element, object dataObject, string format = null, DragDropEffects allowedEffects = DragDropEffects.All, object dragContent = null, Point? offset = null)
		{
			if (element == null)
				throw new ArgumentException(FrameworkResources.ERROR_DRAGOPS_SOURCE_ELEMENT_NULL);
			if (element.Visibility != Visibility.Visible)
				return;

			if (dragContent == null)
				dragContent = GetDragContent(element);
			if (dragContent == null)
			{
				IContentAdapter adapter = GetDragContentAdapter(element);
				if (adapter != null) dragContent = adapter.GetContent(element);
			}
			if (string.IsNullOrEmpty(format))
				format = GetDragFormat(element);
			if (string.IsNullOrEmpty(format))
				format = dataObject?.GetType().Name ?? string.Empty;

			var dragPanel = ControlUtility.FindParent<DragTrackingPanel>(element);
			if (dragPanel == null)
				throw new Exception(FrameworkResources.ERROR_DRAGOPS_TRACKING_PANEL_NOT_FOUND);

			// Cancelling before the assignment notifies the previous source with None; done
			// afterwards, CancelDrag would end the new drag instead.
			CancelDrag();
			DragOperationState.Current = new DragOperationState(element, format, dataObject, allowedEffects);
			dragPanel.BeginDrag(dragContent, offset);
		}
		public static void BeginDrag(FrameworkElement element, string format, object dataObject)
        {
            BeginDrag(element, dataObject, format, DragDropEffects.All);
        }
        public static void BeginDrag(FrameworkElement element, object dataObject, DragDropEffects allowedEffects)
        {
            BeginDrag(element, dataObject, string.Empty, allowedEffects);
        }
        public static void BeginDrag(FrameworkElement element, object dataObject)
        {
            // Uses the runtime type name as the format, so a null dataObject throws
            // NullReferenceException here.
            BeginDrag(element, dataObject, dataObject.GetType().Name, DragDropEffects.All);
        }
		public static void CancelDrag()
		{
			if (DragOperationState.IsDragActive)
			{
				// A source that implements IDragSource learns the drag ended with no effect.
				if (DragOperationState.Current.DragSource is IDragSource)
					((IDragSource)DragOperationState.Current.DragSource).OnCompleteDrop(DragOperationState.Current, DragDropEffects.None);

				// Resets to Empty rather than null, so Current stays non-null after a cancel or a
				// completed drag.
				DragOperationState.Current = DragOperationState.Empty;
			}
		}
		public static void CompleteDrag(DragResult result)
		{
			if (DragOperationState.IsDragActive)
			{
				// The target is notified before the source, so the target handles the drop before
				// the source learns which effect was chosen.
				if (result.Target is IDropTarget)
					((IDropTarget)result.Target).CompleteDrop(DragOperationState.Current);
				if (DragOperationState.Current.DragSource is IDragSource)
				{
					DragDropEffects effect = DragDropEffects.None;

					// Copy needs both the allowed flag and a Ctrl key held. Otherwise Move is used
					// if allowed: with Copy|Move and no Ctrl the result is Move, and with Copy
					// alone and no Ctrl it stays None.
					if (DragOperationState.Current.AllowedEffects.HasFlag(DragDropEffects.Copy))
					{
						if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
						{
							effect = DragDropEffects.Copy;
						}
					}
					if (effect == DragDropEffects.None && DragOperationState.Current.AllowedEffects.HasFlag(DragDropEffects.Move))
					{
						effect = DragDropEffects.Move;
					}

					((IDragSource)DragOperationState.Current.DragSource).OnCompleteDrop(DragOperationState.Current, effect);
				}

				DragOperationState.Current = DragOperationState.Empty;
			}
		}
		
		public static DragResult QueryDrop()
		{
			DragResult result = DragResult.None;

			// Lazily rebuilds the order if nothing has been sorted yet.
			if (sortedTargets == null || sortedTargets.Count == 0)
				SortTargets();
			for (int index = 0; index < sortedTargets.Count; index++ )
			{
				FrameworkElement element = sortedTargets[index];

				if (element.IsEnabled)
				{
					Point point = Mouse.GetPosition(element);
					// Hit test in the target's own coordinates with inclusive edges; a point
					// exactly on ActualWidth still counts.
					if (point.X >= 0d && point.X <= element.ActualWidth &&
						point.Y >= 0d && point.Y <= element.ActualHeight)
					{
						if (QueryCompatibleDrop(element))
						{
							// The result takes the drag's allowed effects as they are, and Offset
							// is the point local to the target.
							result.DropEffects = DragOperationState.Current.AllowedEffects;
							result.Target = element;
							result.Offset = point;

							break;
						}
					}
				}
			}

			return result;
		}
		public static bool   QueryModelDrop(DragResult result)
		{
			// A target without IDropTarget accepts by default; an IDropTarget must return a result
			// that has a Target and non-zero effects.
			if (result.Target is IDropTarget)
			{
				DragResult modelResult = ((IDropTarget)result.Target).QueryFeedback(DragOperationState.Current);
				return modelResult != null && modelResult.CanDrop;
			}
			return true;
		}

		public static bool QueryCompatibleDrop(FrameworkElement element)
		{
			string format   = GetDropSubject(element);
			Type   dataType = GetDropSubjectType(element);
			DragOperationState state = DragOperationState.Current;

			if (state != null && state.Data != null)
			{
				// Matches by exact runtime type, so a subclass of DropSubjectType does not match,
				// or else by equal format strings.
				if (state.Data.GetType() == dataType ||
					state.Format == format)
				{
					return true;
				}
			}

			return false;
		}
		public static DragOperationState GetDropData(FrameworkElement element, DragEventArgs e)
		{
			// Uses the same matching rule as QueryCompatibleDrop but returns the live state
			// instead of a bool, or null when it does not match.
			string format = GetDropSubject(element);
			Type dataType = GetDropSubjectType(element);
			DragOperationState state = DragOperationState.Current;

			if (state != null && state.Data != null)
            {
                if (state.Data.GetType() == dataType ||
                    state.Format == format)
                {
						return state;
                }
            }

			return null;
		}
		/// <summary>
		/// Notifies the source with the caller's effects, then the source's captured model, then
		/// the drop element's DataContext, and ends with Current set to null rather than Empty. It
		/// does not check IsActive, and dropElement is dereferenced, so it must be non-null.
		/// </summary>
		public static void CompleteDrop(FrameworkElement dropElement, bool completed, DragDropEffects effects = DragDropEffects.Move)
		{
			if (DragOperationState.Current != null)
			{
				DragOperationState state = DragOperationState.Current;

				if (state.DragSource is IDragSource) ((IDragSource)state.DragSource).OnCompleteDrop(state, effects);
				if (state.SourceModel is IDragDropModel) ((IDragDropModel)state.SourceModel).OnDragCompleted(state);
				if (dropElement.DataContext != null && dropElement.DataContext is IDragDropModel) ((IDragDropModel)dropElement.DataContext).OnDropCompleted(state);

				DragOperationState.Current = null;
			}
		}
	}
}

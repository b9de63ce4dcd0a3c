/*
 * Carries the outcome of a drop query: the target, the pointer position in target coordinates and
 * the allowed effects. None builds a fresh empty result on each read, and CanDrop needs both a
 * target and a non-zero effect.
 */
using System.Windows;

namespace VallaNo.Windows.Behaviors
{
	public class DragResult
	{
		public FrameworkElement Target { get; set; }
		public Point            Offset { get; set; }
		public DragDropEffects  DropEffects { get; set; }

		public static DragResult None { get { return new DragResult() { Target = null, Offset = new Point(0, 0), DropEffects = DragDropEffects.None }; } }
		public bool CanDrop { get { return Target != null && (int)DropEffects != 0; } }

		public static DragResult FromElement(FrameworkElement element, Point offset, DragDropEffects effects) { return new DragResult() { Target = element, Offset = offset, DropEffects = effects }; }
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Telerik.Windows.Controls;

using VallaNo.Windows.Behaviors;

namespace VallaNo.Windows.Controls.Diagrams
{
    /// <summary>
    /// Defines a provider for diagram visuals.
    /// </summary>
    public interface IDiagramVisualFactory
    {
        /// <summary>
        /// Generates a visual from the specified item.
        /// </summary>
        /// <param name="item">The item to use for generation.</param>
        /// <returns>The generated visual.</returns>
        DiagramVisual GenerateVisual(object item);
    }

    /// <summary>
    /// Defines model for a diagram surface.
    /// </summary>
    public interface IDiagramModel
    {
        /// <summary>
        /// Generates a visual from a data item.
        /// </summary>
        /// <param name="item">The data item.</param>
        /// <returns>The generated visual.</returns>
        DiagramVisual CreateVisualFromItem(object item);
        /// <summary>
        /// Generates a connector from a data item.
        /// </summary>
        /// <param name="item">The data item.</param>
        /// <returns>The generated connector.</returns>
        Connector CreateConnectorFromItem(object item);
        /// <summary>
        /// Validates a connector for creation.
        /// </summary>
        /// <param name="connector">The connector to validate.</param>
        /// <returns>true if the connector instance is valid; otherwise, false.</returns>
        bool ValidateConnector(IConnector connector);
        /// <summary>
        /// Provides a data item for the specified connector.
        /// </summary>
        /// <param name="connector">The connector to create a data item for.</param>
        /// <returns>The created data item.</returns>
        object CreateItemForConnector(IConnector connector);
        /// <summary>
        /// Prepares a visual for a specific data item.
        /// </summary>
        /// <param name="visual">The visual to prepare.</param>
        /// <param name="item">The new data item for this visual.</param>
        void PrepareVisualFromItem(IDiagramVisual visual, object item);
        /// <summary>
        /// Determines whether the specified items are OK to delete.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns>true if items should be visually deleted; otherwise, false.</returns>
        bool OnQueryVisualDelete(IEnumerable<object> items);
        /// <summary>
        /// Delete the specified collection of items.
        /// </summary>
        /// <param name="parentObject">The parent data object from which the items will be removed.</param>
        /// <param name="items">The collection of items to remove.</param>
        void OnDeleteItem(object parentObject, IList<object> items);
        /// <summary>
        /// Occurs when a visual has been changed.
        /// </summary>
        /// <param name="visual">The visual that was changed.</param>
        void OnVisualChanged(IDiagramVisual visual);
        /// <summary>
        /// Occurs prior to removal of a visual.
        /// </summary>
        /// <param name="visual">The visual that will be removed.</param>
        void OnBeforeVisualRemoved(IDiagramVisual visual);
        /// <summary>
        /// Occurs when a visual has been removed.
        /// </summary>
        /// <param name="visual">The visual instance that was removed.</param>
        void OnVisualRemoved(IDiagramVisual visual);
        /// <summary>
        /// Occurs on a system or user induced blockage of a visual removal.
        /// </summary>
        /// <param name="visual">The visual that couldn't be removed.</param>
        void OnVisualRemovalBlocked(IDiagramVisual visual);
        /// <summary>
        /// Occurs when a connector has been changed.
        /// </summary>
        /// <param name="connector">The connector that was changed.</param>
        void OnConnectorChanged(IConnector connector);
        /// <summary>
        /// Occurs prior to removal of a connector.
        /// </summary>
        /// <param name="connector">The connector that will be removed.</param>
        void OnBeforeConnectorRemoved(IConnector connector);
        /// <summary>
        /// Occurs when a connector has been removed.
        /// </summary>
        /// <param name="connector">The conenctor instance that was removed.</param>
        void OnConnectorRemoved(IConnector connector);
        /// <summary>
        /// Occurs subsequent to a drag-drop operation where a data item was moved and a single visual was removed.
        /// </summary>
        /// <param name="dataItem">The data item that was removed.</param>
        void OnItemRemoved(object dataItem);
        /// <summary>
        /// Validates a drag-drop operation for drop.
        /// </summary>
        /// <param name="parentItem">The parent item (if any) that the drag-drop operation is supposed to occur within.</param>
        /// <param name="state">The state of the drag-drop operation.</param>
        /// <returns>true if the item can be dropped at the suggested point; otherwise, false.</returns>
        bool ValidateDrop(object parentItem, DragOperationState state);
        /// <summary>
        /// Occurs when a drag-drop operation needs to add an item.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <param name="location">The suggested point where the item is to be added.</param>
        void OnDropAddItem(object item, Point location);
        /// <summary>
        /// Occurs when a drag-drop operation has completed.
        /// </summary>
        /// <param name="state">The state of the drag-drop operation.</param>
        void OnCompleteDrop(DragOperationState state);
    }

    /// <summary>
    /// Defines a button that is styled to command a diagram surface.
    /// </summary>
    public interface IDiagramCommandButton
    {
        /// <summary>
        /// Gets or sets the command target.
        /// </summary>
        IDiagramContainer CommandTarget { get; set; }
        /// <summary>
        /// Executes the command on the command target.
        /// </summary>
        /// <param name="parameter">Optional command parameters.</param>
        void ExecuteCommand(object parameter = null);
    }

    /// <summary>
    /// Defines an object that has a diagram behavior.
    /// </summary>
    public interface IDiagramBehavior
    {
        /// <summary>
        /// Executes diagram behavior for the mouse down event.
        /// </summary>
        /// <param name="e">The event arguments</param>
        void OnMouseDown(MouseButtonEventArgs e);
        /// <summary>
        /// Executes diagram behavior for the mouse up event.
        /// </summary>
        /// <param name="e">The event arguments</param>
        void OnMouseUp(MouseButtonEventArgs e);
        /// <summary>
        /// Executes diagram behavior for the mouse move event.
        /// </summary>
        /// <param name="e">The event arguments</param>
        void OnMouseMouse(MouseEventArgs e);
        /// <summary>
        /// Executes diagram behavior for the mouse enter event.
        /// </summary>
        /// <param name="e">The event arguments</param>
        void OnMouseEnter(MouseEventArgs e);
        /// <summary>
        /// Executes diagram behavior for the mouse leave event.
        /// </summary>
        /// <param name="e">The event arguments</param>
        void OnMouseLeave(MouseEventArgs e);
        /// <summary>
        /// Executes diagram behavior for the key down event.
        /// </summary>
        /// <param name="e">The event arguments</param>
        void OnKeyDown(KeyEventArgs e);
        /// <summary>
        /// Executes diagram behavior for the key up event.
        /// </summary>
        /// <param name="e">The event arguments</param>
        void OnKeyUp(KeyEventArgs e);
    }

    /// <summary>
    /// Defines an object that contains diagram visuals.
    /// </summary>
    public interface IDiagramContainer
    {
        /// <summary>
        /// Performs hit-testing on diagram visuals.
        /// </summary>
        /// <param name="e">The event arguments received from a mouse button event.</param>
        /// <returns>true if an action was performed; otherwise, false.</returns>
        bool HitTestVisuals(MouseButtonEventArgs e);
    }

    /// <summary>
    /// Defines a visual that has behaviors that are specific to diagrams.
    /// </summary>
    public interface IMorphicVisual
    {
        /// <summary>
        /// Queries the location where a connector should be originate.
        /// </summary>
        /// <param name="point">The connection point to query.</param>
        /// <returns>The location where the connector should originate; otherwise, null if this visual is unable to layout visual connectors.</returns>
        /// <remarks>Implementors should abstain from layout if attributes are not set on the original <see cref="ConnectionPoint"/> instance.</remarks>
        Point? GetConnectionOrigin(ConnectionPoint point);
    }

    /// <summary>
    /// Defines a visual that contains visual connection points.
    /// </summary>
    public interface IConnectionPointVisual
    {
        /// <summary>
        /// Gets the identifier for this <see cref="IConnectionPointVisual"/>.
        /// </summary>
        string Id { get; }
        /// <summary>
        /// Gets a visual connection point by identifier.
        /// </summary>
        /// <param name="id">The identifier of the connection point.</param>
        /// <returns>The connection point requested; otherwise, null.</returns>
        ConnectionPoint QueryConnectionPoint(string id);
        /// <summary>
        /// Gets a collection of child connectors.
        /// </summary>
        /// <param name="sourced">When set, pulls sourced or targeted connector collections only.</param>
        /// <returns>A collection of child connectors.</returns>
        List<Connector> QueryConnectors(bool? sourced = null);
        /// <summary>
        /// Determines whether the visual element contains a connection point with the specified identifier.
        /// </summary>
        /// <param name="id">The connection point identifier.</param>
        /// <returns>true if a connection point with the specified identifier exists; otherwise, false.</returns>
        bool ContainsConnectionPoint(string id);
        /// <summary>
        /// Lays out connectors on the visual.
        /// </summary>
        /// <param name="bounds">The bounds of the visual to which the connectors are attached.</param>
        void LayoutConnectors(Rect bounds);
    }

    /// <summary>
    /// Defines an object that has diagram visual connectors.
    /// </summary>
    public interface IConnectorVisual
    {
        /// <summary>
        /// Gets or sets the identifier for this <see cref="IConnectorVisual"/>.
        /// </summary>
        string Id { get; set; }
        /// <summary>
        /// Gets the unique identifier for this <see cref="IConnectorVisual"/> instance.
        /// </summary>
        string RuntimeId { get; }
        /// <summary>
        /// Gets or sets the object to associate this <see cref="IConnectorVisual"/> with.
        /// </summary>
        object DataContext { get; set; }
        /// <summary>
        /// Gets or sets the user data to associate this <see cref="IConnectorVisual"/> with.
        /// </summary>
        object Tag { get; set; }
        /// <summary>
        /// Gets the source connection point.
        /// </summary>
        ConnectionPoint Source { get; }
        /// <summary>
        /// gets the target connection point.
        /// </summary>
        ConnectionPoint Target { get; }
        /// <summary>
        /// Gets the start point of the <see cref="IConnectorVisual"/>.
        /// </summary>
        Point StartPoint { get; }
        /// <summary>
        /// Gets the end point of the <see cref="IConnectorVisual"/>.
        /// </summary>
        Point EndPoint { get; }
        /// <summary>
        /// Gets or sets the source visual identifier.
        /// </summary>
        string SourceId { get; set; }
        /// <summary>
        /// Gets or sets the target visual identifier.
        /// </summary>
        string TargetId { get; set; }
        /// <summary>
        /// Gets the fully qualified source identifier.
        /// </summary>
        string FullSourceId { get; }
        /// <summary>
        /// Gets the fully qualified target identifier.
        /// </summary>
        string FullTargetId { get; }
        /// <summary>
        /// Gets the underlying data item that the <see cref="IConnectorVisual"/> instance wraps.
        /// </summary>
        object DataItem { get; }
    }

    /// <summary>
    /// Defines a diagram visual that represents a node in a binding diagram.
    /// </summary>
    public interface IDiagramVisual
    {
        /// <summary>
        /// Gets or sets the identifier for this <see cref="IDiagramVisual"/>.
        /// </summary>
        string Id { get; set; }
        /// <summary>
        /// Gets the unique identifier for this <see cref="IDiagramVisual"/> instance.
        /// </summary>
        string RuntimeId { get; }
        /// <summary>
        /// Gets or sets the object to associate this <see cref="IDiagramVisual"/> with.
        /// </summary>
        object DataContext { get; set; }
        /// <summary>
        /// Gets or sets the x-coordinate of the <see cref="IDiagramVisual"/>.
        /// </summary>
        double X { get; set; }
        /// <summary>
        /// Gets or sets the y-coordinate of the <see cref="IDiagramVisual"/>.
        /// </summary>
        double Y { get; set; }
        /// <summary>
        /// Gets or sets the user data to associate this <see cref="IDiagramVisual"/> with.
        /// </summary>
        object Tag { get; set; }
    }

    /// <summary>
    /// Defines a surface visual that is bound to a <see cref="Viewport"/> visual.
    /// </summary>
    public interface ISurfaceVisual
    {
        /// <summary>
        /// Gets or sets the viewport associated with this <see cref="ISurfaceVisual"/> instance.
        /// </summary>
        Viewport Viewport { get; set; }
    }

    /// <summary>
    /// Specifies default single, carindal or corner neutral connection points.
    /// </summary>
    [Flags]
    public enum StandardConnectionPointFlags : int { None = 0, Carindals = 1, Corners = 2, CenterOmni = 4, Default = Carindals | Corners | CenterOmni };

    /// <summary>
    /// Specifies the state of the current connector being placed.
    /// </summary>
    public enum ConnectorDragStates : ushort { None, Source, Target }

    /// <summary>
    /// Specifies rules for forcing target-valid drag connector placement.
    /// </summary>
    [Flags]
    public enum ConnectorDragBehaviors : ushort { AllowUnconnected = 0, RequireSource = 1, RequireTarget = 2, RequireBoth = RequireSource | RequireTarget }

    /// <summary>
    /// Specifies common operation queues.
    /// </summary>
    [Flags]
    public enum DiagramOperationFlags : ushort { None = 0, BindConnectors = 1, BindShapes = 2 }

    /// <summary>
    /// Specifies connection point behaviors.
    /// </summary>
    public enum ConnectionPointKinds : int { Receptor, Source, Omni, BiDirectional = Omni }

    /// <summary>
    /// Specifies how relative or absolute layout is placed with respect to the parent container.
    /// </summary>
    public enum ConnectionPointLayouts : int { Relative, Absolute, Fixed = Absolute }

    /// <summary>
    /// Specifies common connector end kinds.
    /// </summary>
    public enum ConnectorEndKinds : ushort { None, Arrow, Ellipse, Square }

    /// <summary>
    /// Specifies the location of connector end(s).
    /// </summary>
    [Flags]
    public enum ConnectorEnds : ushort { None = 0, Target = 1, Source = 2, Both = Target | Source, Start = Source }

    /// <summary>
    /// Specifies common diagram visual behaviors.
    /// </summary>
    [Flags]
    public enum DiagramVisualFlags : ushort { None = 0, Indestructible = 1, Immovable = 2, Unselectable = 4 }
}

/*
 * Default IDiagramModel for the diagram controls. It builds a ShapeVisual or a Connector for a
 * data item and tags it with that item through DiagramView.SetDataItem. Every validation hook
 * returns true, CreateItemForConnector returns null, and the notification hooks do nothing.
 * Subclasses override the virtual members to supply other visuals, veto connectors, deletes or
 * drops, and react to changes and removals.
 */
using System.Windows;
using System.Collections.Generic;
using VallaNo.Diagnostics;
using VallaNo.Windows.Behaviors;
using VallaNo.Windows.Controls.Diagrams;
using VallaNo.Windows.Data;
using System.Collections;
using VallaNo.Reflection;

namespace VallaNo.Windows.Controls.Diagrams
{
    #region DiagramModel

    public class DiagramModel : VallaNo.Windows.Data.ViewModel, IDiagramModel
    {
        #region Creation

        public DiagramModel()
            : base()
        {
        }

        #endregion
        #region Visual methods

        public virtual DiagramVisual CreateVisualFromItem(object item)
        {
            // The item becomes both the DataContext and the attached data item. ConnectorList
            // later reads the data item back with GetDataItem when it calls ValidateDrop.
            ShapeVisual visual = new ShapeVisual
            {
                DataContext = item
            };

            DiagramView.SetDataItem(visual, item);

            return visual;
        }
        /// <summary>
        /// Returning true accepts every connector.
        /// </summary>
        public virtual bool ValidateConnector(IConnector connector)
        {
            return true;
        }

        /// <summary>
        /// Returning null means no data item is created for the connector.
        /// </summary>
        public virtual object CreateItemForConnector(IConnector connector)
        {
            return null;
        }
        public virtual Connector CreateConnectorFromItem(object item)
        {
            Connector connector = new Connector()
            {
                DataContext = item
            };

            DiagramView.SetDataItem(connector, item);

            return connector;
        }

        /// <summary>
        /// Returning true allows every delete.
        /// </summary>
        public virtual bool OnQueryVisualDelete(IEnumerable<object> items)
        {
            return true;
        }
        /// <summary>
        /// ConnectorList calls this with its own DataContext and the selected data before any
        /// removal.
        /// </summary>
        public virtual void OnDeleteItem(object parentObject, IList<object> items)
        { 
        }

        public virtual void PrepareVisualFromItem(IDiagramVisual visual, object item)
        {
        }
        public virtual void OnVisualChanged(IDiagramVisual visual)
        {
        }
        public virtual void OnBeforeVisualRemoved(IDiagramVisual visual)
        {
        }
        public virtual void OnVisualRemoved(IDiagramVisual visual)
        {
        }
        public virtual void OnVisualRemovalBlocked(IDiagramVisual visual)
        {
        }

        public virtual void OnConnectorChanged(IConnector connector)
        {
        }
        public virtual void OnBeforeConnectorRemoved(IConnector connector)
        {

        }
        public virtual void OnConnectorRemoved(IConnector connector)
        {

        }

        public virtual void OnItemRemoved(object dataItem)
        { 
        }

        #endregion
        #region Drag-drop

        /// <summary>
        /// ConnectorList calls this with its parent visual's data item. Returning false makes the
        /// list refuse the drop.
        /// </summary>
        public virtual bool ValidateDrop(object parentItem, DragOperationState state)
        {
            return true;
        }
        public virtual void OnDropAddItem(object item, Point location)
        {
        }
        public virtual void OnCompleteDrop(DragOperationState state)
        {
        }

        #endregion
    }

    #endregion

}

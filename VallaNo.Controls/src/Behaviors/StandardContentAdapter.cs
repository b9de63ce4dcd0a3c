/*
 * Builds a ContentPresenter that shows what a control currently holds or has selected. For an
 * ItemsControl it looks up a public SelectedItem property by reflection and shows that item. If
 * there is no such property, it looks for a SelectedItems property and shows a formatted count. A
 * ContentControl gives a presenter over its own Content and ContentTemplate, and any other element
 * gives null.
 */
using VallaNo.Reflection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace VallaNo.Windows.Behaviors
{
    /// <summary>
    /// Provides the content that represents the value or selection of a control
    /// </summary>
    public class StandardContentAdapter : IContentAdapter
    {
        /// <summary>
        /// Gets the content value of a control
        /// </summary>
        /// <param name="source">Object to get value from</param>
        /// <returns>Value of the Content Property</returns>
        public object GetContent( FrameworkElement source )
        {
            object content = null;

            if( source is ItemsControl )
            {
                var presenter = new ContentPresenter();
                var items = (ItemsControl)source;
                var itemsType = items.GetType();
                // The property is found by name on the runtime type, so any items control with a
                // public SelectedItem works here. When the property exists but its value is null,
                // the presenter is returned with no content.
                var prop = itemsType.GetProperty( "SelectedItem", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty );
                if( prop != null )
                {
                    object selected = prop.GetValue( items );
                    if( selected != null )
                    {
                        // The generated container is tried first because it can carry its own
                        // Content and template. When ContainerFromItem gives null, or the
                        // container has no Content, the selected data item itself becomes the
                        // content.
                        var selectedItem = items.ItemContainerGenerator.ContainerFromItem( selected ) as FrameworkElement;
                        if( selectedItem != null )
                        {
                            presenter.Content = ReflectionUtility.GetValue( selectedItem, "Content" );
                            presenter.ContentTemplate = ReflectionUtility.GetValue( selectedItem, "ContentTemplate" ) as DataTemplate;
                        }

                        if( presenter.Content == null )
                        {
                            presenter.Content = selected;
                        }
                    }
                }
                else
                {
                    prop = itemsType.GetProperty( "SelectedItems", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty );
                    if( null != prop )
                    {
                        var selected = prop.GetValue( items );
                        if( selected != null && selected is IList )
                        {
                            var list = (IList)selected;
                            // A count of exactly one picks ItemFormat, and every other count, zero
                            // included, picks ItemsFormat. So 0, 1 and 3 selections give plural,
                            // singular and plural text. A SelectedItems value that is not an IList
                            // is shown as a count of zero.
                            string format = ( list.Count > 1 || list.Count == 0 ) ? FrameworkResources.ItemsFormat : FrameworkResources.ItemFormat;
                            presenter.Content = string.Format( format, list.Count );
                        }
                        else
                        {
                            presenter.Content = string.Format( FrameworkResources.ItemsFormat, 0 );
                        }
                    }
                }

                // ItemTemplate is used only as a fallback, when neither the container nor anything
                // else has set a template.
                if( presenter.ContentTemplate == null )
                {
                    prop = itemsType.GetProperty( "ItemTemplate" );
                    if( null != prop )
                    {
                        var template = prop.GetValue( items ) as DataTemplate;
                        presenter.ContentTemplate = template;
                    }
                }

                content = presenter;
            }
            else if( source is ContentControl )
            {
                var contentControl = (ContentControl)source;
                content = new ContentPresenter() { Content = contentControl.Content, ContentTemplate = contentControl.ContentTemplate };
            }

            return content;
        }
    }
}

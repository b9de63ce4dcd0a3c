/*
 * Declares one Show method. It takes a dialog name, Prism dialog parameters, and a callback that
 * receives an IDialogResult.
 */
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Windows;

namespace VallaNo.Infrastructure
{
    public interface IRegionDialogService
    {
        void Show(string name, IDialogParameters dialogParameters, Action<IDialogResult> callback);
    }
}

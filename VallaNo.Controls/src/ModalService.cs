using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telerik.Windows.Controls;
using VallaNo.Reflection;
using VallaNo.Windows.Threading;

namespace VallaNo.Windows
{
    /// <summary>
    /// The ModalService factory that looks up a type of ModalPresenter by context and then wires it up to return a ModalResult from the display of the presenter.
    /// </summary>
    public class ModalService
    {
        /// <summary>
        /// Lazily created on first access, with no locking, so it is meant to be used from one
        /// thread.
        /// </summary>
        public static ModalService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ModalService();
                }
                return _Instance;
            }
        }
        private static ModalService _Instance;

        private Dictionary<string, IModalPresenter> presenters = new Dictionary<string, IModalPresenter>();
        private bool hasEnumeratedLocals;
        private HashSet<Type> dynamicTypes = new HashSet<Type>();
        private ModalService()
        {
        }

        /// <summary>
        /// Displays a Modal window based on the registered type of IModalPresenter for the given contextName. 
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static ModalResult<T> Show<T>(string context, T parameter = null) where T : class
        {
            IModalPresenter presenter = null;
            ModalResult<T> result = ModalResult<T>.Empty;
            try
            {
                presenter = Instance.GetPresenter(context);
                if (presenter == null)
                {
                    throw new ApplicationException(FrameworkResources.ERROR_NO_SUCH_MODAL_PRESENTER, context);
                }
                // The presenter is attached before Activate, so a presenter that completes during
                // activation already has a ModalResult to call.
                result.Presenter = presenter;
                result.Succeeded = presenter != null;

                presenter.Activate(parameter);
            }
            catch (Exception ex)
            {
                result = ModalResult<T>.FromException(ex, presenter, parameter);
            }
            return result;
        }

        /// <summary>
        /// Deactivate runs before the result callbacks, so handlers see the dialog already closed.
        /// The presenter's ModalResult must have been set by Show, otherwise the call throws and is
        /// only traced.
        /// </summary>
        public static void Complete(IModalPresenter presenter, bool completed)
        {
            try
            {
                if (presenter != null)
                {
                    presenter.Deactivate(completed);
                    presenter.ModalResult.OnCompleted(completed);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }
        /// <summary>
        /// The name is resolved the same way as in Show, so for a type found by attribute this
        /// creates a new instance rather than the one that was shown.
        /// </summary>
        public static void Complete(string contextName, bool completed)
        {
            try
            {
                IModalPresenter presenter = Instance.GetPresenter(contextName);
                if (presenter != null)
                {
                    Complete(presenter, completed);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        public static void Submit(IModalPresenter presenter)
        {
            Complete(presenter, true);
        }
        public static void Submit(string contextName)
        {
            Complete(contextName, true);
        }

        public static void Cancel(IModalPresenter presenter)
        {
            Complete(presenter, false);
        }
        public static void Cancel(string contextName)
        {
            Complete(contextName, false);
        }

        /// <summary>
        /// Registered instances take precedence over attribute-discovered types. Lookup by a null
        /// context throws from the dictionary.
        /// </summary>
        private IModalPresenter GetPresenter(string context)
        {
            if (presenters.ContainsKey(context))
                return presenters[context];
            return GetDynamicPresenter(context);


        }
        private List<Assembly> GetDynamicAssemblies()
        {
            List<Assembly> list = new List<Assembly>();
            try
            {
                // An explicit application assembly list takes precedence. Only when it is empty
                // does the search fall back to loaded assemblies whose names start with a fixed
                // set of prefixes, ignoring case.
                var items = ApplicationAssemblies.Items;
                if (items.Count > 0)
                {
                    list.AddRange(items);
                }
                else
                {
                    var matches = AppDomain.CurrentDomain.GetAssemblies().Where(item => item.GetName().Name.StartsWith("Ninja", StringComparison.InvariantCultureIgnoreCase)
                                                                                     || item.GetName().Name.StartsWith("SAF", StringComparison.InvariantCultureIgnoreCase)
                                                                                     || item.GetName().Name.StartsWith("TME", StringComparison.InvariantCultureIgnoreCase)
                                                                                     || item.GetName().Name.StartsWith("DRARORO", StringComparison.InvariantCultureIgnoreCase));
                    list.AddRange(matches);
                }
                
            }
            catch(Exception ex)
            {
                Error.Publish(ex);
            }
            return list;
        }
        private IModalPresenter GetDynamicPresenter(string context)
        {
            IModalPresenter presenter = null;
            try
            {
                // The assembly scan runs only once. Assemblies loaded after the first lookup are
                // never scanned, and the flag is not set if the scan throws.
                if (!hasEnumeratedLocals)
                {
                    var locals = GetDynamicAssemblies();
                    if (locals != null)
                    {
                        VallaNo.Reflection.TypeCatalog tc = new Reflection.TypeCatalog(locals);
                        dynamicTypes = new HashSet<Type>(tc.QueryTypesByAttribute<ModalPresenterAttribute>());
                    }
                    hasEnumeratedLocals = true;
                }

                if (dynamicTypes != null)
                {
                    // Every matching type is instantiated, and the last one found wins. Each call
                    // creates a new presenter, and it is not added to the registry.
                    foreach (Type type in dynamicTypes)
                    {
                        var attr = ReflectionUtility.GetAttribute<ModalPresenterAttribute>(type, false);
                        if (attr != null)
                        {
                            // Ordinal, case-sensitive match on the context name.
                            if (string.Compare(context, attr.ContextName, false) == 0)
                            {
                                presenter = Activator.CreateInstance(type) as IModalPresenter;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Error.PublishQuietly(ex);
            }

            return presenter;
        }

        /// <summary>
        /// Registers a new IModalPresenter instance with the static cache
        /// </summary>
        /// <param name="presenter"></param>
        /// <returns></returns>
        static public bool Register(IModalPresenter presenter)
        {
            bool bRet = false;
            // The first registration for a context name wins. A duplicate returns false and leaves
            // the existing presenter in place.
            if (!Instance.presenters.ContainsKey(presenter.ContextName))
            {
                Instance.presenters.Add(presenter.ContextName, presenter);
                bRet = true;
            }

            return bRet;
        }
        /// <summary>
        /// Removes an existing IModalPresenter instance from the static cache
        /// </summary>
        /// <param name="presenter"></param>
        /// <returns></returns>
        static public bool Deregister(IModalPresenter presenter)
        {
            bool bRet = false;
            if (Instance.presenters.ContainsKey(presenter.ContextName))
            {
                Instance.presenters.Remove(presenter.ContextName);
                bRet = true;
            }

            return bRet;
        }
    }

    /// <summary>
    /// The ProgressService provides a centralized method to indicate the progress of any visual element that 
    /// is still listening to the application on a synchronous thread. Even in Async programming, some operations
    /// must be done on the main UI thread in order to prevent cross threading disasters from happening.
    /// </summary>
    public static class ProgressService
    {
        /// <summary>
        /// The catch-all context. Visuals with no context are stored under it, and requests for it,
        /// or for an unknown context, go to every visual.
        /// </summary>
        public const string ALL_CONTEXTS = "*";

        /// <summary>
        /// Shows progress by sending a message and an optional percent completed value to all controls that 
        /// are listening to a given specified signal. 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="percentComplete"></param>
        /// <param name="context"></param>
        public static void ShowProgress(string message, string context = ALL_CONTEXTS, double? percentComplete = new double?())
        {
            UIDispatcher.Invoke(new Action(() =>
            {
                if (string.IsNullOrEmpty(context))
                    context = ALL_CONTEXTS;

                if (string.IsNullOrEmpty(message))
                    message = FrameworkResources.Working;

                // Visuals are activated before they get the message, so a hidden indicator is
                // showing by the time it updates.
                ActivateProgress(context);

                // An unknown context name falls through to the broadcast branch rather than being
                // ignored.
                if (context != ALL_CONTEXTS && visualMap.ContainsKey(context))
                {
                    // contextual message
                    foreach (var visual in visualMap[context])
                    {
                        visual.OnProgressChanged(message, percentComplete);
                    }
                }
                else
                {
                    // blast out all contexts
                    foreach (string ctx in visualMap.Keys)
                    {
                        foreach (var visual in visualMap[ctx])
                        {
                            visual.OnProgressChanged(message, percentComplete);
                        }
                    }
                }
            }));
        }
        /// <summary>
        /// Sends an event to open the progress indicator to the given context or to all contexts if none was specified.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="active"></param>
        static private void ActivateProgress(string context, bool active = true)
        {
            // Called from within the dispatcher call in ShowProgress, so it already runs on the UI
            // thread.
            if (context != ALL_CONTEXTS && visualMap.ContainsKey(context))
            {
                foreach (var visual in visualMap[context])
                {
                    visual.IsActive = active;
                }
            }
            else
            {
                foreach (string ctx in visualMap.Keys)
                {
                    foreach (var visual in visualMap[ctx])
                    {
                        visual.IsActive = active;
                    }
                }
            }
        }

        /// <summary>
        /// Sends an event to close the progress indicator to the given context or to all contexts if none was specified
        /// </summary>
        /// <param name="context"></param>
        public static void EndProgress(string context = ALL_CONTEXTS)
        {
            // Like ShowProgress, an unknown context deactivates every visual.
            UIDispatcher.Invoke(new Action(() =>
            {
                if (context != ALL_CONTEXTS && visualMap.ContainsKey(context))
                {
                    foreach (var visual in visualMap[context])
                    {
                        visual.IsActive = false;
                    }
                }
                else
                {
                    foreach (string ctx in visualMap.Keys)
                    {
                        foreach (var visual in visualMap[ctx])
                        {
                            visual.IsActive = false;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Maps a context name to its visuals. It is read and written without locks, so every
        /// access must happen on the UI thread.
        /// </summary>
        private static Dictionary<string, HashSet<IProgressVisual>> visualMap = new Dictionary<string, HashSet<IProgressVisual>>();
        /// <summary>
        /// Connects the given IProgressVisual instance to the current master map of ProgressVisual instances
        /// </summary>
        /// <param name="visual"></param>
        public static void ConnectVisual(IProgressVisual visual)
        {
            string context = (!string.IsNullOrEmpty(visual.ProgressContext)) ? visual.ProgressContext : ALL_CONTEXTS;
            HashSet<IProgressVisual> visuals = null;
            if (visualMap.ContainsKey(context))
            {
                visuals = visualMap[context];
            }
            else
            {
                visuals = new HashSet<IProgressVisual>();
                visualMap.Add(context, visuals);
            }

            if (visuals != null && !visuals.Contains(visual))
            {
                visuals.Add(visual);
                if(visual is System.Windows.FrameworkElement)
                {
                    ((System.Windows.FrameworkElement)visual).Unloaded += OnElementUnloaded;
                }
            }
        }
        /// <summary>
        /// Disconnects the given IProgressVisual instance from the current master map of ProgressVisual instances
        /// </summary>
        /// <param name="visual"></param>
        public static void DisconnectVisual(IProgressVisual visual)
        {
            string context = (!string.IsNullOrEmpty(visual.ProgressContext)) ? visual.ProgressContext : ALL_CONTEXTS;
            if (visualMap.ContainsKey(context))
            {
                var visuals = visualMap[context];
                if (visuals.Contains(visual))
                {
                    visuals.Remove(visual);
                    if (visual is System.Windows.FrameworkElement)
                    {
                        ((System.Windows.FrameworkElement)visual).Unloaded -= OnElementUnloaded;
                    }
                }
            }
        }
        /// <summary>
        /// Handles a visual as it changes the context from one to another. It should always be disconnected from 
        /// one context before being connected to another.
        /// </summary>
        /// <param name="visual"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public static void OnVisualProgressContextChanged(IProgressVisual visual, string oldValue, string newValue)
        {
            bool active = visual.IsActive;
            string oldContext = (!string.IsNullOrEmpty(oldValue)) ? oldValue : ALL_CONTEXTS;
            HashSet<IProgressVisual> oldVisuals;
            if (visualMap.TryGetValue(oldContext, out oldVisuals) && oldVisuals.Remove(visual) && visual is System.Windows.FrameworkElement)
            {
                ((System.Windows.FrameworkElement)visual).Unloaded -= OnElementUnloaded;
            }
            visual.IsActive = false;
            ConnectVisual(visual);
            visual.IsActive = active;
        }

        private static void OnElementUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if(sender is IProgressVisual)
            {
                DisconnectVisual((IProgressVisual)sender);
            }
        }
    }
}

/*
 * A serializable alert made of a title, description, solution text and level. Every setter goes
 * through BindableBase.SetProperty, so listeners hear only about real changes. IsActive is true
 * only when both title and description are non-empty.
 */
using System;
using VallaNo.Infrastructure;

namespace VallaNo.StoreServ.Model
{
    [Serializable()]
    public class AlertItem : BindableBase, IAlertItem
    {
        private string title;
        private string description;
        private string solution;
        private AlertMode alertLevel;

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        public string Solution
        {
            get { return solution; }
            set { SetProperty(ref solution, value); }
        }

        public AlertMode AlertLevel
        {
            get { return alertLevel; }
            set { SetProperty(ref alertLevel, value); }
        }

        public override string ToString()
        {
            // Level name and description are joined with no separator between them; title and
            // solution are left out.
            return $"{alertLevel.ToString()}{description}";
        }

        public bool IsActive
        {
            get { return !(string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Description)); }
        }

        /// <summary>
        /// Writes the backing fields directly, so no per-property events fire; the single
        /// OnPropertyChanged call passes a null name, which listeners treat as all properties
        /// changed. AlertLevel keeps its value.
        /// </summary>
        public void Clear()
        {
            title = string.Empty;
            description = string.Empty;
            solution = string.Empty;
            OnPropertyChanged();
        }
    }

}

/*
 * Base for catalog items that carry a display name, an arbitrary tag object and an image location.
 * Every setter goes through the inherited SetProperty, and the Name setter also passes
 * OnNameChanged to it.
 */
using System;
using VallaNo.Data;
using Newtonsoft.Json;

namespace VallaNo.StoreOnce.Data
{
    [Serializable]
    public class Descriptive : Bindable
    {
        private String _Name;
        private Object _Tag;
        private Uri _ImageUri;

        public Descriptive()
        { }

        [JsonProperty]
        public String Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value, OnNameChanged, nameof(Name)); }
        }

        [JsonProperty]
        public Object Tag
        {
            get { return _Tag; }
            set { SetProperty(ref _Tag, value, nameof(Tag)); }
        }

        [JsonProperty]
        public Uri ImageUri
        {
            get { return _ImageUri; }
            set { SetProperty(ref _ImageUri, value, nameof(ImageUri)); }
        }

        /// <summary>
        /// Does nothing here. The Name setter passes it as a callback to SetProperty, so subclasses
        /// override it to react when the name is set.
        /// </summary>
        protected virtual void OnNameChanged()
        { }
    }
}

/*
 * Keeps user-supplied prices keyed by SKU, saves them as JSON in the user's Personal folder and
 * applies them to a session's products. Load reads the file, makes the result the shared Current
 * instance and sets the active flag, whose setter broadcasts a pricing change. ApplyToSession then
 * overwrites the prices of products, drawers and kits whose SKU appears in Current. Store writes
 * any instance but leaves Current and the flag unchanged, so ApplyToSession has no effect until
 * Load has run.
 */
using VallaNo.ComponentModel;
using VallaNo.Data;
using VallaNo.ServiceModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace VallaNo.StoreOnce.Data
{
    [Serializable]
    public class UserPricing : Bindable
    {
        public UserPricing()
        {
        }

        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
            set
            {
                SetProperty<string>(ref _UserName, value, nameof(UserName));
            }
        }

        private DateTime _Created;
        public DateTime Created
        {
            get { return _Created; }
            set
            {
                SetProperty<DateTime>(ref _Created, value, nameof(Created));
            }
        }

        private static bool _IsUserPricingActive;
        /// <summary>
        /// Toggles when Current is not null and prices exist
        /// </summary>
		public static bool IsUserPricingActive
        {
            get { return _IsUserPricingActive; }
            private set
            {
                if (value != _IsUserPricingActive)
                {
                    _IsUserPricingActive = value;
                }
                // The broadcast is sent on every set, even when the value is unchanged, with
                // Current as its payload.
                BroadcastService.Send("PricingChanged", Current);
            }
        }

        Dictionary<string, double> _Prices;
        public Dictionary<string, double> Prices
        {
            get
            {
                // Created on first read, so a null from JSON or from the setter still gives
                // callers an empty table.
                if (_Prices == null)
                {
                    _Prices = new Dictionary<string, double>();
                }
                return _Prices;
            }
            set
            {
                SetProperty(ref _Prices, value, nameof(Prices));
            }
        }



        /// <summary>
        /// Only Load replaces this; as a static member it is not written by Json.NET serialization
        /// in Store.
        /// </summary>
        private static UserPricing _Current;
        public static UserPricing Current
		{
			get { return _Current; }
			private set
			{
				_Current = value;
			}
		}

        

        public static void ApplyToSession(Session session)
        {
            try
            {
                // Without loaded pricing, nothing is changed.
                if (UserPricing.Current != null)
                {
                    foreach (var scenario in session.Items)
                    {
                        foreach (var product in scenario.Products)
                        {
                            
                            // A price changes only when its SKU is in the table; a null SKU makes
                            // the dictionary lookup throw, which ends the pass and keeps the
                            // prices already set.
                            if (UserPricing.Current.Prices.ContainsKey(product.SKU))
                            {
                                product.Price = UserPricing.Current.Prices[product.SKU];
                            }
                            foreach (var drawer in product.Drawers)
                            {
                                // Drawers that are NullDrawer or have no SKU keep their price, but
                                // their kits are still priced below.
                                if (!(drawer is NullDrawer))
                                {
                                    if (!string.IsNullOrEmpty(drawer.SKU))
                                    {
                                        if (UserPricing.Current.Prices.ContainsKey(drawer.SKU))
                                        {
                                            drawer.Price = UserPricing.Current.Prices[drawer.SKU];
                                        }
                                    }
                                }

                                foreach (var kit in drawer.Kits)
                                {
                                    if (UserPricing.Current.Prices.ContainsKey(kit.SKU))
                                    {
                                        kit.Price = UserPricing.Current.Prices[kit.SKU];
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                // Failures are published quietly instead of thrown, so a stopped pass looks the
                // same to callers as a complete one.
                Error.PublishQuietly(exc);
            }
        }

        public void SetPrice(string sku, double price)
        {
            // Adds or overwrites, so a repeated SKU keeps only the latest price.
            if (!Prices.ContainsKey(sku))
            {
                Prices.Add(sku, price);
            }
            else
            {
                Prices[sku] = price;
            }
        }

        static string GetLocalPath()
        {
            // Personal is the user's documents folder on Windows.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.None);
            return Path.Combine(folder, "StoreOncePricing.json");
        }

        public static ServiceResult Store(UserPricing item)
        {
            return Store(item, GetLocalPath());
        }

        public static ServiceResult Store(UserPricing item, string filename)
        {
            ServiceResult result = ServiceResult.Success;
            try
            {
                // Writes compact JSON and replaces any existing file; errors come back as a failed
                // result.
                File.WriteAllText(filename, JsonConvert.SerializeObject(item, Formatting.None));
            }
            catch (Exception exc)
            {
                result = ServiceResult.FromException(exc);
            }
            return result;
        }

        public static bool Exists()
        {
            return Exists(GetLocalPath());
        }

        public static bool Exists(string filepath)
        {
            return File.Exists(filepath);
        }

        public static ServiceResult<UserPricing> Load()
        {
            return Load(GetLocalPath());
        }

        public static ServiceResult<UserPricing> Load(string filepath)
        {
            ServiceResult<UserPricing> result = ServiceResult<UserPricing>.Success;
            try
            {
                string json = File.ReadAllText(filepath);
                result.Value = JsonConvert.DeserializeObject<UserPricing>(json);
                // Current is set before the checks below, so a file that deserializes to null
                // leaves Current null, and the next line's exception becomes a failed result.
                Current = result.Value;
                // The file's creation time overrides any Created value stored in the JSON.
                Current.Created = File.GetCreationTime(filepath);

                // The flag is on only when at least one price was loaded; an empty table turns it
                // off but still broadcasts.
                IsUserPricingActive = (result.Value != null) && (result.Value.Prices.Count > 0);

            }
            catch (Exception exc)
            {
                // A read or parse failure leaves Current and the flag as they were.
                result = ServiceResult<UserPricing>.FromException(exc);
            }
            return result;
        }
    }
}

/*
 * Converts a dynamic, column-oriented payload into four typed lists of capacity, controller, cache
 * and workload rows. The data constructor chains to the parameterless one, so every list exists
 * before ParseContent fills it. Each section holds parallel arrays: the row count comes from one
 * array, and every other array in that section is read at the same index. Sections that
 * IsPropertyExist reports as missing are skipped, and their lists stay empty.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Infosight.Models
{
    public class InfosightOuput
    {
        /// <summary>
        /// Starts all four lists empty, so callers can enumerate them even when the payload has no
        /// matching section.
        /// </summary>
        public InfosightOuput()
        {
            Capacities = new List<CapacityRequirement>();
            Cache = new List<Cache>();
            Controllers = new List<Controller>();
            Workloads = new List<InfosightWorkload>();
        }

        public InfosightOuput(dynamic content) : this()
        {
            ParseContent(content);
        }

        public List<CapacityRequirement> Capacities { get; set; }
        public List<Cache> Cache { get; set; }
        public List<Controller> Controllers { get; set; }
        public List<InfosightWorkload> Workloads { get; set; }

        private void ParseContent(dynamic content)
        {
            // Null is rejected with a plain Exception before any member is looked up.
            if (content == null)
            {
                throw new Exception("Content cannot be null");
            }
            int count = 0;
            // Capacity is the only section that also checks an inner member. Rows are counted from
            // app, so if app has 3 entries, indices 0 to 2 are also read from group and needs_TB,
            // and a shorter group array fails at index 2.
            if (IsPropertyExist(content, "capacity") && IsPropertyExist(content.capacity, "app"))
            {
                count = content.capacity.app.Count;
                for (int i = 0; i < count; i++)
                {
                    // Each cast converts the dynamic element at run time, and an element that does
                    // not convert throws rather than being skipped.
                    Capacities.Add(new CapacityRequirement()
                    {
                        App = (string)content.capacity.app[i],
                        Category = (string)content.capacity.group[i],
                        Needs_TB = (double)content.capacity.needs_TB[i],
                    });
                }
            }

            // Only the top-level member is checked here. The count comes from model, so every
            // other controller array needs at least that many entries.
            if (IsPropertyExist(content, "controller"))
            {
                count = content.controller.model.Count;
                for (int i = 0; i < count; i++)
                {
                    Controllers.Add(new Controller()
                    {
                        model = (string)content.controller.model[i],
                        product_family = (string)content.controller.product_family_name[i],
                        cpu = (double)content.controller.cpu[i],
                        cpu_over100 = (long)content.controller.cpu_over100[i],
                        number = (long)content.controller.number[i],
                        model_disp = (string)content.controller.model_disp[i],
                        cpu_disp = (long)content.controller.cpu_disp[i],
                        rec = (string)content.controller.rec[i],
                    });
                }
            }

            if (IsPropertyExist(content, "cache"))
            {
                // Rows are counted from model, so variable and value are read at the same indices.
                count = content.cache.model.Count;
                for (int i = 0; i < count; i++)
                {
                    Cache.Add(new Cache()
                    {
                        model = (string)content.cache.model[i],
                        variable = (string)content.cache.variable[i],
                        value = (double)content.cache.value[i]
                    });
                }
            }

            if (IsPropertyExist(content, "wk_hist"))
            {
                // Rows are counted from parameter, so app, bin and value must be at least as long.
                count = content.wk_hist.parameter.Count;
                for (int i = 0; i < count; i++)
                {
                    Workloads.Add(new InfosightWorkload()
                    {
                        parameter = (string)content.wk_hist.parameter[i],
                        app = (string)content.wk_hist.app[i],
                        bin = (double)content.wk_hist.bin[i],
                        value = (double)content.wk_hist.value[i]
                    });
                }
            }
        }

        /// <summary>
        /// An ExpandoObject is checked by its dictionary keys. Any other object is checked by
        /// reflection over the public properties of its runtime type, so members supplied only
        /// through dynamic dispatch are not found.
        /// </summary>
        public static bool IsPropertyExist(dynamic settings, string name)
        {
            if (settings is ExpandoObject)
                return ((IDictionary<string, object>)settings).ContainsKey(name);

            return settings.GetType().GetProperty(name) != null;
        }
    }
}

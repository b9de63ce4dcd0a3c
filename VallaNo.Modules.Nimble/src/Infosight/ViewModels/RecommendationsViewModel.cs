/*
 * Builds the recommendation list shown after a sizing request. LoadRecommendations takes the
 * service output and the inputs that were sent, and derives one reduction ratio and one total
 * capacity need for the whole request. It then makes a recommendation for each controller row of
 * the chosen series. Next it fills ShortList and selects its first entry as CurrentRecommendation;
 * each assignment raises a change notification through SetProperty.
 */
using Infosight.Models;
using Nimble.Data;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using VallaNo.Dialogs;
using VallaNo.Modules.Nimble.Models;

namespace Infosight.ViewModels.Wizard
{
    /// <summary>
    /// Turns the service's answer into array recommendations: one per controller row of the
    /// selected series, carrying the summed capacity need, the model's cache need and the
    /// reduction ratio that the workloads expect.
    /// </summary>
    public class RecommendationsViewModel : BindableBase
    {
        private readonly NimbleRepository _repository;
        private readonly IDialogService _dialogService;
        private List<InfoSightRecommendation> _recommendations;
        private List<InfoSightRecommendation> _shortList;
        private InfoSightRecommendation _currentRecommendation;

        public RecommendationsViewModel(NimbleRepository repository, IDialogService dialogService)
        {
            _repository = repository;
            _dialogService = dialogService;
        }

        public List<InfoSightRecommendation> Recommendations { get => _recommendations; set => SetProperty(ref _recommendations, value); }

        /// <summary>The recommendations the service did not rule out.</summary>
        public List<InfoSightRecommendation> ShortList { get => _shortList; set => SetProperty(ref _shortList, value); }

        public InfoSightRecommendation CurrentRecommendation { get => _currentRecommendation; set => SetProperty(ref _currentRecommendation, value); }

        public void LoadRecommendations(InfosightOuput output, Inputs inputs)
        {
            var apps = inputs.Data.MyApps;
            // Effective size over stored size, for the workloads whose reduction is on.
            var size = apps.Sum(x => (double)x.cap.sizeTB);
            // Each workload's stored size is its size divided by the compression and dedupe
            // factors that are on. Example: 10 TB with comp_X 2 and dedupe_X 2.5 stores 2 TB; add
            // a 10 TB workload with both off (stores 10 TB) and the ratio is 20 / 12 ≈ 1.67.
            var stored = apps.Sum(x => x.cap.sizeTB / ((x.features.comp_on ? x.cap.comp_X : 1) * (x.features.dedupe_on ? x.cap.dedupe_X : 1)));
            // With no stored capacity (no workloads, or all sizes zero) the ratio is 1 instead of
            // a division by zero.
            var ratio = stored > 0 ? size / stored : 1;
            // One summed need is given to every recommendation, since it does not depend on the
            // model.
            var needs = output.Capacities.Sum(x => x.Needs_TB);

            // A null selectedSeries keeps every controller row. Exclude is true unless rec equals
            // "yes" in any letter case, so a missing rec excludes the row. The cache need sums
            // every cache row of the same model and is 0 when there is none.
            Recommendations = output.Controllers
                .Where(x => inputs.selectedSeries == null || inputs.selectedSeries.Contains(x.product_family))
                .Select(x => new InfoSightRecommendation
                {
                    Model = x.model,
                    Series = x.product_family,
                    ExpectedMaxCPU = x.cpu,
                    Exclude = !string.Equals(x.rec, "yes", StringComparison.OrdinalIgnoreCase),
                    UsableCapacityNeedsTB = needs,
                    CacheNeedsTB = output.Cache.Where(c => c.model == x.model).Sum(c => c.value),
                    ExpectedReductionRatio = ratio
                }).ToList();
            // One decimal in the current culture's number format, e.g. 2.04 becomes "2.0 TB".
            Recommendations.ForEach(x => x.CacheNeedsTBstr = $"{x.CacheNeedsTB:N1} TB");
            ShortList = Recommendations.Where(x => !x.Exclude).ToList();
            // Null when no row matched the series or every row is excluded.
            CurrentRecommendation = ShortList.FirstOrDefault();
        }
    }
}

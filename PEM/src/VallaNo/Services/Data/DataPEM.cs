/*
 * Holds the outcome of one performance estimate: a workload label, the chosen operating point
 * (IOPS and response time), status flags, and the raw curve returned by the native library.
 * Throughput figures are derived on demand as IOPS times block size. GetDriveCurve asks the native
 * library for the peak and preferred indices on the stored curve and emits the points before a
 * cut-off, scaled against the IOPS at that cut-off.
 */
using System;
using System.Collections.Generic;

using PEM.Data;

using static VallaNo.Services.PEM;

namespace VallaNo.Services.Data
{
    [Serializable]
    public class DataPEM
    {
        #region Properties

        public string Name { get; set; }

        public double ReadPercent { get; set; }

        public bool IsPortLimited { get; set; }

        public bool IsApproximate { get; set; }

        public bool IsInterpolated { get; set; }

        public double IOPS { get; set; }

        public double ResponseTime { get; set; }

        public double BPS { get { return IOPS * BlockSize; } }

        public long BlockSize { get; set; }

        public double UnthrottledBPS { get { return UnthrottledIOPS * BlockSize; } }

        public string FormatedThroughput { get { return PEM.ThroughputConverter(BPS); } }

        public PerfData DataPoints { get => _dataPoints; set { _dataPoints = value; } }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// A result counts as successful exactly when no error text was set.
        /// </summary>
        public bool Success => string.IsNullOrEmpty(ErrorMessage);
        public double UnthrottledIOPS { get; set; }
        public double ClosestIOPS { get; set; }
        public double ClosestRT { get; set; }
        public int PreferredIntensity { get; set; }

        #endregion Properties

        private PerfData _dataPoints;

        public IEnumerable<DriveCurvePoint> GetDriveCurve()
        {
            List<DriveCurvePoint> result = new List<DriveCurvePoint>();

            // The curve field itself is passed by ref to the native lookups; if either lookup
            // returns a non-success code, an empty list is returned.
            if (PEM.getPeakIntensity(ref _dataPoints, out int peakIndex) == PEM_SUCCESS
                && PEM.getPreferredIntensity(ref _dataPoints, out int preferredIndex) == PEM_SUCCESS)
            {
                // Example: peak index 40 and preferred index 20 give min(40, 24) = 24 points
                // (indices 0–23); when both are 0 the floor of 1 still emits index 0.
                int numPoints = Math.Max(1, Math.Min(peakIndex, (int)(preferredIndex * 1.2)));
                // Intensity is scaled by the IOPS at index numPoints, one past the last emitted
                // point; the floor of 1 keeps a zero reading from becoming the divisor.
                double maxIOPS = Math.Max(1, _dataPoints.iops[numPoints]);
                for (int i = 0; i < numPoints; i++)
                {
                    result.Add(new DriveCurvePoint()
                    {
                        BlockSize = BlockSize,
                        IOPS = _dataPoints.iops[i],
                        ResponseTime = _dataPoints.rt[i],
                        Intensity = _dataPoints.iops[i] / maxIOPS
                    });
                }
            }

            return result;
        }
    }

    public class DriveCurvePoint
    {
        public double ResponseTime { get; internal set; }

        public double Intensity { get; internal set; }

        public double IOPS { get; internal set; }

        public long BlockSize { get; internal set; }
    }
}

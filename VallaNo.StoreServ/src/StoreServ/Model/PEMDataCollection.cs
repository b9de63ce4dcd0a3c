/*
 * Holds a curve of DriveCurvePoint values plus the peak, preferred and closest IOPS, RT and MBPS
 * figures for binding. Each stored setter raises PropertyChanged only when the value changes.
 * HasDataPoints, MaxIOPS and AxisMaxIOPS are computed on every read rather than stored. Setting
 * DataPoints therefore also raises events for those three names, so bound views re-read them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VallaNo.Services.Data;

namespace VallaNo.StoreServ.Model
{
    [Serializable()]
    public class PEMDataCollection : INotifyPropertyChanged
    {
        IEnumerable<DriveCurvePoint> _datapoints;
        double _closestIOPS, _closestRT, _peakrt, _peakiops, _peakmbps, _preferredrt, _preferrediops, _preferredmbps;

        public bool HasDataPoints
        {
            get
            {
                var dataPoints = DataPoints;
                // A null sequence counts as having no points instead of throwing.
                return dataPoints != null ? dataPoints.Any() : false;
            }
        }

        /// <summary>
        /// The set of the curve data points.
        /// </summary>
        public IEnumerable<DriveCurvePoint> DataPoints
        {
            get { return _datapoints; }
            set
            {
                // This is a reference comparison: assigning a different sequence with the same
                // points still raises events, while changing the current collection in place
                // raises none.
                if (_datapoints != value)
                {
                    _datapoints = value;
                    OnPropertyChanged("DataPoints");
                    OnPropertyChanged("HasDataPoints");
                    OnPropertyChanged("AxisMaxIOPS");
                    OnPropertyChanged("MaxIOPS");
                }
 
            }
        }

        public double ClosestIOPS
        {
            get { return _closestIOPS; }
            set
            {
                // Exact double comparison, so values that differ only by rounding still raise an
                // event.
                if (_closestIOPS != value)
                {
                    _closestIOPS = value;
                    OnPropertyChanged("ClosestIOPS");
                }
            }
        }

        public double ClosestRT
        {
            get { return _closestRT; }
            set
            {
                if (_closestRT != value)
                {
                    _closestRT = value;
                    OnPropertyChanged("ClosestRT");
                }
            }
        }

        public double AxisMaxIOPS
        {
            // Pads the already padded maximum by another 0.1%: a last point of 1000 IOPS gives
            // MaxIOPS 1001 and AxisMaxIOPS 1002.001.
            get { return this.MaxIOPS * 1.001; }
        }

        public double MaxIOPS
        {
            get
            {
                // Uses the last point rather than the largest, so the result is the true maximum
                // only when points are in ascending IOPS order. Null or empty input gives 0. A
                // lazy sequence is enumerated once for Any and again for Last.
                double max = 0;
                if (this.DataPoints != null)
                {
                    if (this.DataPoints.Any())
                        max = this.DataPoints.Last().IOPS * 1.001;
                }
                return max;
            }
        }

        public double PeakRT
        {
            get { return _peakrt; }
            set
            {
                if (_peakrt != value)
                {
                    _peakrt = value;
                    OnPropertyChanged("PeakRT");
                }
            }
        }

        public double PeakIOPS
        {
            get { return _peakiops; }
            set
            {
                if (_peakiops != value)
                {
                    _peakiops = value;
                    OnPropertyChanged("PeakIOPS");
                }
            }
        }

        public double PeakMBPS
        {
            get { return _peakmbps; }
            set
            {
                if (_peakmbps != value) 
                {
                    _peakmbps = value;
                    OnPropertyChanged("PeakMBPS");
                }
            }
        }

        public double PreferredRT
        {
            get { return _preferredrt; }
            set
            {
                if (_preferredrt != value)
                {
                    _preferredrt = value;
                    OnPropertyChanged("PreferredRT");
                }
            }
        }

        public double PreferredIOPS
        {
            get { return _preferrediops; }
            set
            {
                if (_preferrediops != value)
                {
                    _preferrediops = value;
                    OnPropertyChanged("PreferredIOPS");
                }
            }
        }

        public double PreferredMBPS
        {

            get { return _preferredmbps; }
            set
            {
                if (_preferredmbps != value) 
                {
                    _preferredmbps = value;
                    OnPropertyChanged("PreferredMBPS");
                }
            }
        }


        /// <summary>
        /// Keeps subscribers out of binary serialization, which would otherwise try to serialize
        /// every attached listener along with the data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so outside code can raise a notification for any name. Property names are passed
        /// here as literal strings, so renaming a property means updating its string too.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}

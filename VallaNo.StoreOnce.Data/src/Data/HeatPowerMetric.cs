/*
 * Holds one set of electrical and thermal figures (amps, watts, volt-amps and heat) for a given
 * power standard. Instances are built by copying, by supplying values, or from Empty, and they can
 * be summed with +. ModelPowerMetric groups such figures per SKU, keying normal and maximum
 * readings by power standard.
 */
using System;
using System.Collections.Generic;
using VallaNo.Data;
using Newtonsoft.Json;

namespace VallaNo.StoreOnce.Data
{
    [Serializable]
    public class HeatPowerMetric : Bindable
    {
        private PowerStandards _PowerStandard;
        private double _Amps;
        private double _Watts;
        private double _VoltAmps;
        private double _Heat;

        public HeatPowerMetric()
        { }

        /// <summary>
        /// A null source is allowed. It leaves every value at its default, which means zeros and
        /// the enum's default standard.
        /// </summary>
        public HeatPowerMetric(HeatPowerMetric source)
        {
            if (source != null)
            {
                this.PowerStandard = source.PowerStandard;
                this.Amps = source.Amps;
                this.VoltAmps = source.VoltAmps;
                this.Watts = source.Watts;
                this.Heat = source.Heat;
            }
        }

        /// <summary>
        /// The arguments come in the order amps, watts, volt-amps, heat, which differs from the
        /// order the assignments below use.
        /// </summary>
        public HeatPowerMetric(PowerStandards standard, double amps, double watts, double voltAmps, double heat)
        {
            this.PowerStandard = standard;
            this.Amps = amps;
            this.VoltAmps = voltAmps;
            this.Watts = watts;
            this.Heat = heat;
        }

        /// <summary>
        /// Builds a fresh instance on each read, with all four values at zero and the standard set
        /// to V208. Callers can change the result without affecting later reads.
        /// </summary>
        public static HeatPowerMetric Empty
        {
            get
            {
                var val = new HeatPowerMetric();
                val.PowerStandard = PowerStandards.V208;

                return val;
            }
        }

        /// <summary>
        /// The result takes its standard from the left operand only. The four numbers are summed
        /// field by field; for example, 1.5 A + 2 A gives 3.5 A. Both operands are dereferenced, so
        /// neither may be null.
        /// </summary>
        public static HeatPowerMetric operator +(HeatPowerMetric b1, HeatPowerMetric b2)
        {
            HeatPowerMetric val = new HeatPowerMetric();
            val.PowerStandard = b1.PowerStandard;
            val.Amps = b1.Amps + b2.Amps;
            val.Watts = b1.Watts + b2.Watts;
            val.VoltAmps = b1.VoltAmps + b2.VoltAmps;
            val.Heat = b1.Heat + b2.Heat;

            return val;
        }

        public PowerStandards PowerStandard
        {
            get { return _PowerStandard; }
            set { SetProperty(ref _PowerStandard, value, nameof(PowerStandard)); }
        }

        public double Amps
        {
            get { return _Amps; }
            set { SetProperty(ref _Amps, value, nameof(Amps)); }
        }

        public double Watts
        {
            get { return _Watts; }
            set { SetProperty(ref _Watts, value, nameof(Watts)); }
        }

        public double VoltAmps
        {
            get { return _VoltAmps; }
            set { SetProperty(ref _VoltAmps, value, nameof(VoltAmps)); }
        }

        public double Heat
        {
            get { return _Heat; }
            set { SetProperty(ref _Heat, value, nameof(Heat)); }
        }

        /// <summary>
        /// Defers to the base class, so the four values are not compared here.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Heat is labelled in BTU in this text.
        /// </summary>
        public override string ToString()
        {
            return String.Format("A: {0}, W:{1}, VA: {2}, Heat: {3} BTU", Amps, Watts, VoltAmps, Heat);
        }
    }

    [Serializable]
    public class ModelPowerMetric
    {
        /// <summary>
        /// Both dictionaries start empty rather than null, so entries can be added without first
        /// creating the dictionary.
        /// </summary>
        public Dictionary<PowerStandards, HeatPowerMetric> NormalPower { get; set; } = new Dictionary<PowerStandards, HeatPowerMetric>();
        public Dictionary<PowerStandards, HeatPowerMetric> MaxPower { get; set; } = new Dictionary<PowerStandards, HeatPowerMetric>();
        public ModelPowerMetric()
        {
        }

        public string SKU { get; set; }
    }
}

/*
 * Bindable workload record holding a name, required IOPS, size, CAGR and a set of option flags.
 * Every setter goes through Prism's SetProperty, which stores the value and raises PropertyChanged
 * only when it differs from the current one, so bound views refresh only on real changes.
 */
using Newtonsoft.Json;
using Prism.Mvvm;

namespace Nimble.Data.Model
{
    public class Workload : BindableBase
    {
        private string name;
        private long requiredIOPS;
        private double size;
        private double cagr;

        /// <summary>
        /// Both InfoSight model flags start true, so a new workload uses them until a setter clears
        /// them.
        /// </summary>
        private bool useInfoSightCapacityModel = true;
        private bool useInfoSightWorkloadModel = true;

        /// <summary>
        /// Compression and deduplication default to on, while encryption and data protection keep
        /// the bool default of false.
        /// </summary>
        private bool isCompressed = true;
        private bool isDeduped = true;
        private bool isEncrypted;
        private bool isDataProtected;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public long RequiredIOPS
        {
            get { return requiredIOPS; }
            set { SetProperty(ref requiredIOPS, value); }
        }

        public double Size
        {
            get { return size; }
            set { SetProperty(ref size, value); }
        }

        public double CAGR
        {
            get { return cagr; }
            set { SetProperty(ref cagr, value); }
        }

        public bool UseInfoSightCapacityModel
        {
            get { return useInfoSightCapacityModel; }
            set { SetProperty(ref useInfoSightCapacityModel, value); }
        }

        public bool UseInfoSightWorkloadModel
        {
            get { return useInfoSightWorkloadModel; }
            set { SetProperty(ref useInfoSightWorkloadModel, value); }
        }

        public bool IsCompressed
        {
            get { return isCompressed; }
            set { SetProperty(ref isCompressed, value); }
        }

        public bool IsDeduped
        {
            get { return isDeduped; }
            set { SetProperty(ref isDeduped, value); }
        }

        public bool IsEncrypted
        {
            get { return isEncrypted; }
            set { SetProperty(ref isEncrypted, value); }
        }
        public bool IsDataProtected
        {
            get { return isDataProtected; }
            set { SetProperty(ref isDataProtected, value); }
        }
    }
}

/*
 * Carries GetCablingInformation's result: the balance flag, the cabling mode and the imbalance
 * explanation.
 */
using StoreServ.Data.Model;

namespace StoreServ.Data
{
    public class CablingInfo
    {
        public bool IsOptimized { get; set; }
        public CablingMode Type { get; set; }
        public string BalanceMessage { get; set; }
    }
}

/*
 * Paging request for transaction history: how many entries to skip and how many to take.
 */
namespace GaltaDor.Models
{
    public class LoyaltyTransactionHistoryParameter
    {
        public int Skip { get; set; }
        public int Take { get; set; }
    }
}

/*
 * One entry in a member's wallet history, with outlet details, plus display texts and a colour
 * derived from the amounts.
 */
using System;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Models.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GaltaDor.Models
{
    public class LoyaltyTransactionHistory : BaseModel
    {
        public int WalletTransactionDetailID { get; set; }
        public string TransactionNo { get; set; }
        public DateTimeOffset TransactionDate { get; set; }
        public int SystemWalletTransactionTypeID { get; set; }
        public decimal Amount { get; set; }
        public string OutletDescription { get; set; }
        public string OutletImageUrl { get; set; }
        public string OutletIconUrl { get; set; }
        public string OutletBannerImageBackgroundColor { get; set; }
        public decimal? InvoiceAmount { get; set; }

        [JsonIgnore]
        public string DisplayAmount
        {
            get
            {
                // The sign goes in the prefix and the number is shown absolute with two decimals.
                // 12.5 gives "+ Rs 12.50", -1234.5 gives "- Rs 1,234.50" in a culture using
                // commas, and zero counts as plus.
                if (Amount >= 0)
                    return "+ Rs " + Math.Abs(Amount).ToString("N2");
                else
                    return "- Rs " + Math.Abs(Amount).ToString("N2");
            }
        }

        [JsonIgnore]
        public string DisplayInvoiceAmount
        {
            get
            {
                // No invoice amount gives an empty string; a present one is shown absolute, with
                // two decimals and no sign.
                if (InvoiceAmount != null && InvoiceAmount.HasValue)
                    return "Rs " + Math.Abs(InvoiceAmount.Value).ToString("N2");
                else
                    return "";
            }
        }

        [JsonIgnore]
        public Color? AmountColor
        {
            get
            {
                // Zero and above are green and negatives use the app's LabelColor resource; any
                // exception from the lookup or cast returns null.
                try
                {
                    if (Amount >= 0)
                        return Color.Green;
                    else
                        return (Color)App.Current.Resources["LabelColor"];
                }
                catch (Exception e)
                {
                    return null;
                }
            }
        }
    }
}

/*
 * A routing effect that Xamarin.Forms resolves to its platform implementations through the
 * registered effect name.
 */
using Xamarin.Forms;

namespace JalteTo.Mobile.Core.Effects
{
    public class EntryLineColorEffect : RoutingEffect
    {
        public EntryLineColorEffect() : base("eShopOnContainers.EntryLineColorEffect")
        {
        }
    }
}

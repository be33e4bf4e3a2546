/*
 * Signature for handlers given the sender and the new and previous positions.
 */
namespace JalteTo.Mobile.Controls
{
   public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}

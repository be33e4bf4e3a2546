/*
 * Signature for handlers given the sender and args whose Cancel flag they may set.
 */
namespace JalteTo.Mobile.Controls
{
   public delegate void PositionChangingEventHandler(object sender, PositionChangingEventArgs e);
}

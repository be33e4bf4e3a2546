/*
 * Keeps a Xamarin.Forms behavior's binding context equal to that of the element it is attached to.
 * Attaching stores the element, copies its context and subscribes to BindingContextChanged. Each
 * change copies the context again, and detaching unsubscribes and clears the reference.
 */
using Xamarin.Forms;

namespace JalteTo.Mobile.Core.Behaviors.Base
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;

            // A null context is skipped, so the behavior keeps whatever context it already had.
            if (bindable.BindingContext != null)
                BindingContext = bindable.BindingContext;

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }




    }
}

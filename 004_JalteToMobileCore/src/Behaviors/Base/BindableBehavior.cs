/*
 * Copies the binding context of the attached element onto the behavior. Attaching stores the
 * element, copies a non-null context and subscribes to BindingContextChanged, and each change
 * copies it again. Detaching only unsubscribes; AssociatedObject keeps referring to the last
 * element.
 */
using System;
using Xamarin.Forms;

namespace JalteTo.Mobile.Core.Behaviors.Base
{
    public class BindableBehavior<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T visualElement)
        {
            base.OnAttachedTo(visualElement);
            AssociatedObject = visualElement;

            if (visualElement.BindingContext != null)
                BindingContext = visualElement.BindingContext;

            visualElement.BindingContextChanged += OnBindingContextChanged;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnDetachingFrom(T view)
        {
            view.BindingContextChanged -= OnBindingContextChanged;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Reads the context through AssociatedObject, so this relies on OnAttachedTo having
            // stored the element first.
            BindingContext = AssociatedObject.BindingContext;
        }






    }
}

/*
 * Groups child animations, declared as XAML content, and plays them one after another as a single
 * animation. Before each child begins or resets, a child without its own Target receives the story
 * board's Target. One target set on the story board therefore covers the whole sequence. Each
 * child is awaited before the next starts, so durations add up rather than overlap.
 */
#region using

using JalteTo.Mobile.Core.Animations.Base;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

#endregion

namespace JalteTo.Mobile.Core.Animations
{
    /// <summary>
    /// StoryBoard class
    /// </summary>
    [ContentProperty(nameof(Animations))]
    public class StoryBoard : AnimationBase
    {
        #region Lifecycle
        public StoryBoard()
        {
            Animations = new List<AnimationBase>();
        }

        public StoryBoard(List<AnimationBase> animations)
        {
            // The caller's list is kept as given; a null list makes BeginAnimation and
            // ResetAnimation throw when they enumerate it.
            Animations = animations;
        }
        #endregion

        #region Properties

        public List<AnimationBase> Animations { get; }

        #endregion

        #region Methods

        protected override async Task BeginAnimation()
        {
            foreach (AnimationBase animation in Animations)
            {
                if (animation.Target == null)
                {
                    // The assignment sticks, so a later run keeps this target even if the story
                    // board's Target has since changed.
                    animation.Target = Target;
                }

                await animation.Begin();
            }
        }

        protected override async Task ResetAnimation()
        {
            foreach (AnimationBase animation in Animations)
            {
                if (animation.Target == null)
                {
                    animation.Target = Target;
                }

                await animation.Reset();
            }
        }
        #endregion
    }
}

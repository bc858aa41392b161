/*
 * Builds WPF animations that move a Thickness or a double to a target value over a given number of
 * milliseconds, 200 by default. Both use the same ease-in-out power curve, so thickness and
 * numeric transitions look alike.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace RensaTro.Data
{
    public class AnimationHelper
    {
        /// <summary>
        /// 添加动画
        /// </summary>
        /// <param name="thickness"></param>
        /// <param name="milliseconds"></param>
        /// <returns></returns>
        public static ThicknessAnimation CreateAnimation(Thickness thickness = new Thickness(), double milliseconds = 200)
        {
            // Only the To value is set, so the animation starts from the property's current value.
            // With the default argument, the target is a Thickness of zero on all four sides.
            var thicknessAnimation = new ThicknessAnimation(thickness, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
            var easingFunction = new PowerEase()
            {
                EasingMode = EasingMode.EaseInOut
            };
            thicknessAnimation.EasingFunction = easingFunction;

            return thicknessAnimation;
        }

        public static DoubleAnimation CreateAnimation(double toValue, double milliseconds = 200)
        {
            var doubleAnimation = new DoubleAnimation(toValue, new Duration(TimeSpan.FromMilliseconds(milliseconds)));
            var easingFunction = new PowerEase()
            {
                EasingMode = EasingMode.EaseInOut
            };
            doubleAnimation.EasingFunction = easingFunction;
            return doubleAnimation;
        }
    }
}

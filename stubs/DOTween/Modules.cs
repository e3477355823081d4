// Stand-in for DOTween (Demigiant), written for this build: the UI, sprite and audio module shortcuts.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Text target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        /// <summary>
        /// endValue is used as given in this stub, unlike DOTween, which first clamps it to the
        /// range 0 to 1.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            return ShortcutExtensions.Lerp(new TweenerCore<float, float, FloatOptions>(), target, duration, () => target.fillAmount, v => target.fillAmount = v, endValue, ShortcutExtensions.LerpFloat);
        }

        // Tweens only the alpha, leaving the colour's other channels as they are at each step.
        internal static TweenerCore<Color, Color, ColorOptions> Fade(object target, Func<Color> get, Action<Color> set, float endValue, float duration)
        {
            return ShortcutExtensions.Lerp(new TweenerCore<Color, Color, ColorOptions>(), target, duration, () => get().a,
                a => { Color c = get(); c.a = a; set(c); }, endValue, ShortcutExtensions.LerpFloat);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTweenModuleUI.Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }
    }

    public static class DOTweenModuleAudio
    {
        /// <summary>
        /// endValue is used as given in this stub, unlike DOTween, which first clamps the target
        /// volume to the range 0 to 1.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
        {
            return ShortcutExtensions.Lerp(new TweenerCore<float, float, FloatOptions>(), target, duration, () => target.volume, v => target.volume = v, endValue, ShortcutExtensions.LerpFloat);
        }
    }
}

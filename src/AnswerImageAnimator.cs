/*
 * Reveals an answer image by animating the width of its RectTransform from one side, with
 * coroutines started through three public entry points. Each size animation anchors the rect to
 * its parent's center and puts the pivot on the left or right edge, so changing sizeDelta grows or
 * shrinks the image from that edge. A progress value t that runs from 0 to 1 drives Vector2.Lerp
 * between two sizes. The half-slide variants aim for half the starting width plus an offset and
 * pass through bounce phases on the way. The blink variant animates the image alpha instead and
 * can then fade out a CanvasGroup.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class AnswerImageAnimator : MonoBehaviour
{
    [SerializeField] private RectTransform rectTransform = null;
    [SerializeField] private Image image = null;

    /// <summary>
    /// Width the full and simultaneous-hit slides start from, and the starting width of the pushing
    /// slide from the right.
    /// </summary>
    [SerializeField] private float _slideAnimationImageStartOffset = 0.0f;
    /// <summary>
    /// Progress per second for the full slide, so a value of 2 finishes in about half a second.
    /// </summary>
    [SerializeField] private float _slideAnimationSpeed = 0.0f;

    /// <summary>
    /// Working speed of the simultaneous-hit slide. It changes by the acceleration once per frame,
    /// not scaled by time.
    /// </summary>
    [SerializeField] private float _halfSlideAnimationSpeed = 0.0f;
    [SerializeField] private float _halfSlideAnimationAcceleration = 0.0f;
    /// <summary>
    /// Speed the pushing slide resets its working speed to at the start of each run.
    /// </summary>
    [SerializeField] private float _halfSlidePushingAnimationStartSpeed = 0.0f;
    [SerializeField] private float _halfSlidePushingAnimationAcceleration = 0.0f;
    [SerializeField] private float _halfSlideAnimationTargetOffset = 0.0f;
    /// <summary>
    /// Working speed of the pushing slide, which is reset from the start speed at the start of each
    /// run.
    /// </summary>
    [SerializeField] private float _halfSlidePushAnimationSpeed = 0.0f;

    [SerializeField] private float _blinkAnimationSpeed = 0.0f;
    [SerializeField] private int _blinkAnimationRepeats = 0;

    [SerializeField] private float _fadeAnimationSpeed = 0.0f;

    /// <summary>
    /// SimultaneousHit selects the dip-and-return animation. Every other variation selects the
    /// pushing animation.
    /// </summary>
    public void StartHalfSlideAnimation(SlideAnimations slideAnimation, HalfSlideVariations halfSlideVariation, Sprite animationSprite)
    {
        if (halfSlideVariation == HalfSlideVariations.SimultaneousHit)
        {
            StartCoroutine(HalfSlideSimultaneousHitAnimation(slideAnimation, animationSprite));
        }
        else
        {
            StartCoroutine(HalfSlidePushingAnimation(slideAnimation, animationSprite));
        }
    }

    public void StartSlideAnimation(SlideAnimations slideAnimation, Sprite animationSprite)
    {
        StartCoroutine(SlideAnimation(slideAnimation, animationSprite));
    }

    public void StartBlinkAnimation(BlinkAnimations blinkAnimation, Sprite blinkSprite, CanvasGroup hideInTheEnd)
    {
        StartCoroutine(BlinkAnimation(blinkAnimation, blinkSprite, hideInTheEnd));
    }

    private IEnumerator SlideAnimation(SlideAnimations slideAnimation, Sprite animationSprite)
    {
        // The current size is the final size. The animation only changes the width, so the height
        // stays the same.
        Vector2 targetSize = rectTransform.rect.size;
        Vector2 startSize = new Vector2(_slideAnimationImageStartOffset, targetSize.y);

        // With both anchors at the parent's center, anchoredPosition is measured from that center.
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);

        if (slideAnimation == SlideAnimations.FromLeft)
        {
            // The left edge is pinned at minus half the width, so the image grows rightward across
            // the full area.
            rectTransform.pivot = new Vector2(0.0f, 0.5f);
            rectTransform.anchoredPosition = new Vector2(-targetSize.x / 2, 0.0f);
        }
        else
        {
            rectTransform.pivot = new Vector2(1.0f, 0.5f);
            rectTransform.anchoredPosition = new Vector2(targetSize.x / 2, 0.0f);
        }

        rectTransform.GetComponent<Image>().sprite = animationSprite;
        image.enabled = true;

        float t = 0.0f;
        while (t < 1.0f)
        {
            // The last frame can end with t just under 1, so the size is set to the target after
            // the loop.
            rectTransform.sizeDelta = Vector2.Lerp(startSize, targetSize, t);
            t += _slideAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        rectTransform.sizeDelta = targetSize;
    }

    private IEnumerator HalfSlidePushingAnimation(SlideAnimations slideAnimation, Sprite animationSprite)
    {
        Vector2 targetSize = rectTransform.rect.size;
        // Computed from the full width before targetSize is replaced by the half-width target.
        float anchoredPositionOffset = targetSize.x / 2;
        // For example, a width of 400 and an offset of 20 give a target width of 220.
        targetSize = new Vector2((targetSize.x / 2) + _halfSlideAnimationTargetOffset, targetSize.y);

        Vector2 startSize = new Vector2(_slideAnimationImageStartOffset, targetSize.y);

        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);

        Vector2 firstBounceSize = Vector2.zero;
        Vector2 secondBounceSize = Vector2.zero;

        if (slideAnimation == SlideAnimations.FromLeft)
        {
            rectTransform.pivot = new Vector2(0.0f, 0.5f);
            rectTransform.anchoredPosition = new Vector2(-anchoredPositionOffset, 0.0f);

            // (220 - 20) * 2 gives back the full 400, so from the left the image starts full width
            // and narrows. In the same example the sizes go 400, 154, 242, 220; from the right
            // they go start offset, 286, 198, 220.
            startSize = new Vector2(((targetSize.x - _halfSlideAnimationTargetOffset) * 2.0f), targetSize.y);
            firstBounceSize = new Vector2(targetSize.x * 0.7f, targetSize.y);
            secondBounceSize = new Vector2(targetSize.x * 1.1f, targetSize.y);
        }
        else
        {
            rectTransform.pivot = new Vector2(1.0f, 0.5f);
            rectTransform.anchoredPosition = new Vector2(anchoredPositionOffset, 0.0f);

            firstBounceSize = new Vector2(targetSize.x * 1.3f, targetSize.y);
            secondBounceSize = new Vector2(targetSize.x * 0.9f, targetSize.y);
        }

        rectTransform.GetComponent<Image>().sprite = animationSprite;
        image.enabled = true;

        // The doublings below change this copy, so each run starts from the set acceleration.
        float acceleration = _halfSlidePushingAnimationAcceleration;
        _halfSlidePushAnimationSpeed = _halfSlidePushingAnimationStartSpeed;

        float t = 0.0f;
        while (t < 1.0f)
        {
            // The speed rises while t is below 0.45 and then falls. The changes are per frame, so
            // the timing depends on the frame rate.
            rectTransform.sizeDelta = Vector2.Lerp(startSize, firstBounceSize, t);

            if (t < 0.45f)
            {
                _halfSlidePushAnimationSpeed += acceleration;
            }
            else
            {
                _halfSlidePushAnimationSpeed -= acceleration;
            }

            // Once the speed drops below zero the phase stops early, possibly before reaching its
            // target size.
            if (_halfSlidePushAnimationSpeed < 0.0f)
            {
                _halfSlidePushAnimationSpeed = 0.0f;
                break;
            }

            t += _halfSlidePushAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        // The next phase starts from the size actually reached, because the loop may have ended
        // early.
        firstBounceSize = rectTransform.sizeDelta;
        // The acceleration doubles in each later phase, which makes each bounce shorter and
        // sharper.
        acceleration *= 2.0f;

        t = 0.0f;
        while (t < 1.0f)
        {
            rectTransform.sizeDelta = Vector2.Lerp(firstBounceSize, secondBounceSize, t);

            if (t < 0.45f)
            {
                _halfSlidePushAnimationSpeed += acceleration;
            }
            else
            {
                _halfSlidePushAnimationSpeed -= acceleration;
            }

            if (_halfSlidePushAnimationSpeed < 0.0f)
            {
                _halfSlidePushAnimationSpeed = 0.0f;
                break;
            }

            t += _halfSlidePushAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        // The final phase also starts from wherever the second bounce stopped. Unlike the other
        // animations, it does not set the target size at the end.
        secondBounceSize = rectTransform.sizeDelta;
        acceleration *= 2.0f;

        t = 0.0f;
        while (t < 1.0f)
        {
            rectTransform.sizeDelta = Vector2.Lerp(secondBounceSize, targetSize, t);

            if (t < 0.45f)
            {
                _halfSlidePushAnimationSpeed += acceleration;
            }
            else
            {
                _halfSlidePushAnimationSpeed -= acceleration;
            }

            if (_halfSlidePushAnimationSpeed < 0.0f)
            {
                _halfSlidePushAnimationSpeed = 0.0f;
                break;
            }

            t += _halfSlidePushAnimationSpeed * Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator HalfSlideSimultaneousHitAnimation(SlideAnimations slideAnimation, Sprite animationSprite)
    {
        Vector2 targetSize = rectTransform.rect.size;
        float anchoredPositionOffset = targetSize.x / 2;
        // Same half-width target as the pushing variant, for example 220 for a width of 400 with
        // an offset of 20.
        targetSize = new Vector2((targetSize.x / 2) + _halfSlideAnimationTargetOffset, targetSize.y);

        Vector2 startSize = new Vector2(_slideAnimationImageStartOffset, targetSize.y);

        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);

        if (slideAnimation == SlideAnimations.FromLeft)
        {
            rectTransform.pivot = new Vector2(0.0f, 0.5f);
            rectTransform.anchoredPosition = new Vector2(-anchoredPositionOffset, 0.0f);
        }
        else
        {
            rectTransform.pivot = new Vector2(1.0f, 0.5f);
            rectTransform.anchoredPosition = new Vector2(anchoredPositionOffset, 0.0f);
        }

        rectTransform.GetComponent<Image>().sprite = animationSprite;
        image.enabled = true;

        float t = 0.0f;
        while (t < 1.0f)
        {
            rectTransform.sizeDelta = Vector2.Lerp(startSize, targetSize, t);

            // The speed keeps growing for the whole grow phase, so the image reaches the target at
            // its fastest.
            _halfSlideAnimationSpeed += _halfSlideAnimationAcceleration;

            t += _halfSlideAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        // The first dip narrows the image to 75% of the target width, for example 165 of 220.
        Vector2 dipSize = new Vector2(targetSize.x * 0.75f, targetSize.y);

        t = 0.0f;
        while (t < 1.0f)
        {
            rectTransform.sizeDelta = Vector2.Lerp(targetSize, dipSize, t);

            _halfSlideAnimationSpeed -= _halfSlideAnimationAcceleration;

            // The dip ends as soon as the speed falls below zero, and the image springs back from
            // the width it reached.
            if (_halfSlideAnimationSpeed < 0.0f)
            {
                _halfSlideAnimationSpeed = 0.0f;
                break;
            }

            t += _halfSlideAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        dipSize = rectTransform.sizeDelta;

        t = 0.0f;
        while (t < 1.0f)
        {
            rectTransform.sizeDelta = Vector2.Lerp(dipSize, targetSize, t);

            _halfSlideAnimationSpeed += _halfSlideAnimationAcceleration;

            t += _halfSlideAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        rectTransform.sizeDelta = targetSize;
        // The second dip goes only to 95% of the target, so the rebound is smaller.
        dipSize = new Vector2(targetSize.x * 0.95f, targetSize.y);

        t = 0.0f;
        while (t < 1.0f)
        {
            rectTransform.sizeDelta = Vector2.Lerp(targetSize, dipSize, t);

            _halfSlideAnimationSpeed -= _halfSlideAnimationAcceleration;

            if (_halfSlideAnimationSpeed < 0.0f)
            {
                _halfSlideAnimationSpeed = 0.0f;
                break;
            }

            t += _halfSlideAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        dipSize = rectTransform.sizeDelta;

        t = 0.0f;
        while (t < 1.0f)
        {
            rectTransform.sizeDelta = Vector2.Lerp(dipSize, targetSize, t);

            _halfSlideAnimationSpeed += _halfSlideAnimationAcceleration;

            t += _halfSlideAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        // Snaps to the exact target after the last rebound.
        rectTransform.sizeDelta = targetSize;
    }

    private IEnumerator BlinkAnimation(BlinkAnimations blinkAnimation, Sprite blinkSprite, CanvasGroup hideInTheEnd)
    {
        // The blink works on the image alpha and does not touch its size or pivot.
        image.sprite = blinkSprite;
        image.enabled = true;

        float maxAlpha = 1.0f;
        float alpha = 0.0f;
        // The image starts fully transparent with a white tint, so the sprite's own colors show.
        image.color = new Color(1.0f, 1.0f, 1.0f, alpha);

        // Each repeat fades in to full and back out. A count of zero skips straight to the final
        // fade-in.
        for (int i = 0; i < _blinkAnimationRepeats; i++)
        {
            // The loop tests the alpha already applied, so it runs one frame after alpha passes
            // the maximum.
            while (image.color.a < maxAlpha)
            {
                image.color = new Color(1.0f, 1.0f, 1.0f, alpha);

                alpha += _blinkAnimationSpeed * Time.deltaTime;

                yield return null;
            }

            // Sets the alpha back to exactly full before the fade-out, because the fade-in can
            // overshoot.
            alpha = maxAlpha;

            while (image.color.a > 0.0f)
            {
                image.color = new Color(1.0f, 1.0f, 1.0f, alpha);

                alpha -= _blinkAnimationSpeed * Time.deltaTime;

                yield return null;
            }
        }

        // After the repeats the image fades in once more and stays visible.
        while (image.color.a < maxAlpha)
        {
            image.color = new Color(1.0f, 1.0f, 1.0f, alpha);

            alpha += _blinkAnimationSpeed * Time.deltaTime;

            yield return null;
        }

        image.color = new Color(1.0f, 1.0f, 1.0f, maxAlpha);

        // With no CanvasGroup passed, the animation ends on the visible image.
        if (hideInTheEnd != null)
        {
            alpha = maxAlpha;

            // Fades the whole group, including this image if it is inside the group, at the fade
            // speed.
            while (hideInTheEnd.alpha > 0.0f)
            {
                hideInTheEnd.alpha = alpha;

                alpha -= _fadeAnimationSpeed * Time.deltaTime;

                yield return null;
            }

            hideInTheEnd.alpha = 0.0f;
        }
    }
}

/*
 * Fades a UI Image and places it on screen by moving its anchors. ResetTimer starts a one-second
 * countdown; each Update lowers it by the elapsed time and sets alpha to the remaining time times
 * 1.333. SetScale resizes the image from screen size only while the countdown runs, and the
 * directional subclass places the image at construction through either SetPosition overload.
 */
using UnityEngine;
using UnityEngine.UI;

namespace KinematicCharacterController.Examples
{
    /// <summary>
    /// Simple write to damage indicator behavior
    /// </summary>
    public class SimpleDamageIndicator
    {
        private float timer;
        private Image image;

        public SimpleDamageIndicator(Image img)
        {
            image = img;
        }

        public void Update(float deltaTime)
        {
            //update alpha
            if (timer > 0.0f)
            {
                timer = Mathf.Max(0.0f, timer - deltaTime);

                // Alpha stays clamped at 1 until timer drops below 0.75, then fades linearly:
                // timer 0.5 gives 0.6665.
                image.color = new Color(image.color.r, image.color.g, image.color.b, Mathf.Min(1.0f, timer * 1.333f));
            }
        }

        //adapt to screen size
        public void SetScale()
        {
            //only needs to update if visible anywhere
            if (timer > 0)
            {
                image.rectTransform.sizeDelta = new Vector2(Screen.width / image.rectTransform.lossyScale.x + image.rectTransform.localScale.x * 0.5f,
                Screen.height / image.rectTransform.lossyScale.y + image.rectTransform.localScale.y * 0.5f);
            }
        }

        //set position
        public void SetPosition(Vector2 screenDir)
        {
            // Each distance is how far along screenDir the centre must travel to reach the
            // top/bottom or left/right edge; a near-zero component gives infinity so the other
            // edge is chosen.
            float hDist = Mathf.Abs(screenDir.y) > 0.01?Screen.height * 0.5f / Mathf.Abs(screenDir.y):float.PositiveInfinity;
            float vDist = Mathf.Abs(screenDir.x) > 0.01 ? Screen.width * 0.5f / Mathf.Abs(screenDir.x) : float.PositiveInfinity;

            Vector2 anchorPos;
            // The smaller distance is the edge hit first. On 1920x1080 with dir (1, 0.2): hDist
            // 2700, vDist 960, so anchor becomes (1, 0.678).
            if (hDist < vDist)
            {
                anchorPos = new Vector2((Screen.width * 0.5f + screenDir.x * hDist) / Screen.width,
                (Screen.height * 0.5f + screenDir.y * hDist) / Screen.height);
                image.rectTransform.anchorMin = image.rectTransform.anchorMax = anchorPos;
            }
            else
            {
                anchorPos = new Vector2((Screen.width * 0.5f + screenDir.x * vDist) / Screen.width,
                (Screen.height * 0.5f + screenDir.y * vDist) / Screen.height);
                image.rectTransform.anchorMin = image.rectTransform.anchorMax = anchorPos;
            }

            // Zeroing the offset puts the image exactly on the anchor point.
            image.rectTransform.anchoredPosition = Vector2.zero;
        }

        //set position for rings
        public void SetPosition(float horzRat, bool front)
        {
            Vector2 anchorPos; 
            // horzRat is the horizontal anchor fraction; front anchors at the top edge, otherwise
            // the bottom.
            anchorPos = new Vector2(horzRat,front?1:0);
            image.rectTransform.anchorMin = image.rectTransform.anchorMax = anchorPos;

            image.rectTransform.anchoredPosition = Vector2.zero;
        }

        //resets timer to show the image
        public void ResetTimer()
        {
            timer = 1.0f;
        }

        //hides it
        public void ZeroTimer()
        {
            timer = 0.0f;
            // Alpha is cleared here because Update no longer touches the colour once timer is
            // zero.
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0.0f);
        }
    }

    /// <summary>
    /// Directional damage indicator behavior
    /// </summary>
    public class DirectionalDamageIndicator : SimpleDamageIndicator
    {
        public DirectionalDamageIndicator(Image img) : base(img){}
        public DirectionalDamageIndicator(Image img, Vector2 screenDir) : base(img)
        {
            SetPosition(screenDir);
        }
        public DirectionalDamageIndicator(Image img, float horzRat, bool front) : base(img)
        {
            SetPosition(horzRat, front);
        }
    }

}

/*
 * Swaps a UI Image between its starting look and a hover look as the pointer enters and leaves,
 * either by sprite or by tint, and Deselect restores the starting look. Start caches the Image
 * with its initial sprite and color, and the pointer handlers and Deselect do nothing unless Start
 * found an Image.
 */
using UnityEngine;

public class ButtonUIHandler : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
{
    private UnityEngine.UI.Image myImage;
    private Sprite defaultSprite;
    private Color defaultColor;
    [Header("Hover Settings")]
    public bool imageHover;
    public Sprite hoverSprite;
    public Color hoverColor;
    [Header("Click Settings")]
    public bool imageClick;
    public Sprite pressedSprite;
    public Color pressedColor;
    /// <summary>
    /// Guards every image write, so a button without an Image component ignores pointer events
    /// instead of touching a null reference.
    /// </summary>
    private bool haveImage = false;


    private void Start()
    {
        myImage = GetComponent<UnityEngine.UI.Image>();

        if (myImage != null)
        {
            haveImage = true;
            defaultSprite = myImage.sprite;
            defaultColor = myImage.color;
        }
    }

    void LateUpdate()
    {
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    /// <summary>
    /// With imageHover set only the sprite changes, otherwise only the color, so the other property
    /// keeps whatever value it had.
    /// </summary>
    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (haveImage)
        {
            if (imageHover)
            {
                myImage.sprite = hoverSprite;
            }
            else
            {
                myImage.color = hoverColor;
            }
        }
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (haveImage)
        {
            if (imageHover)
            {
                myImage.sprite = defaultSprite;
            }
            else
            {
                myImage.color = defaultColor;
            }
        }
    }

    private void SetSprite(Sprite sprite)
    {
        if (haveImage)
        {
            myImage.sprite = sprite;
        }
    }

    private void SetColor(Color color)
    {
        if (haveImage)
        {
            myImage.color = color;
        }
    }

    /// <summary>
    /// Resets both sprite and color, unlike OnPointerExit, which resets only the one property that
    /// hovering changed.
    /// </summary>
    public void Deselect()
    {
        if (haveImage)
        {
            myImage.sprite = defaultSprite;
            myImage.color = defaultColor;
        }
    }
}

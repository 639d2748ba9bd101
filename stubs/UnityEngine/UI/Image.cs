// Stand-in for Unity UI's Image and Text: they keep what they show (sprite, fill, text); nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite;
        [SerializeField] Sprite m_OverrideSprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class Text : Graphic
    {
        public string text = "";
    }
}

// Stand-in for UnityEngine.UI graphics (Graphic, MaskableGraphic, Image) and GraphicRaycaster: they keep colour, sprite and fill; nothing is drawn or hit.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }

        // The fade is drawn by the renderer, which is absent: the call is taken and nothing changes.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class GraphicRaycaster : UIBehaviour { }
}

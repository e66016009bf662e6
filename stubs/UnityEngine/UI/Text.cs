// Stand-in for Unity UI's legacy Text: holds its text.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        protected string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}

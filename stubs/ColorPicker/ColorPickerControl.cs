// Stand-in for Unity UI Extensions' ColorPickerControl: holds the picked colour and raises onValueChanged
// when it changes; nothing is drawn. Compiled with src/, where its ColorChangedEvent stands.
namespace UnityEngine.UI.Extensions.ColorPicker
{
    public class ColorPickerControl : MonoBehaviour
    {
        public ColorChangedEvent onValueChanged;
        [SerializeField] private Color _currentColor;

        public Color CurrentColor
        {
            get { return _currentColor; }
            set
            {
                if (value == _currentColor) return;
                _currentColor = value;
                onValueChanged.Invoke(value);
            }
        }

        public override string ToString() { return CurrentColor.ToString(); }
    }
}

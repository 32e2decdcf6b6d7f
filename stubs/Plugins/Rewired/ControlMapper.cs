// Stand-in for the Rewired input library: the ControlMapper rebinding screen and its canvas scaler.
using UnityEngine;
using UnityEngine.UI;

namespace Rewired.UI.ControlMapper
{
    /// <summary>The rebinding screen: open once shown (it opens itself on Start when openOnStart is set) until closed.</summary>
    public class ControlMapper : MonoBehaviour
    {
        public bool openOnStart = true;
        bool open;

        public bool isOpen { get { return open; } }

        void Start()
        {
            if (openOnStart)
            {
                Open();
            }
        }

        public void Open()
        {
            open = true;
        }

        public void Close()
        {
            open = false;
        }
    }

    public class CanvasScalerExt : CanvasScaler
    {
    }
}

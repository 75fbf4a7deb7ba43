using UnityEngine.UI;

namespace Vega
{
    /// <summary>
    /// A click made from code, as the user's would be.
    /// </summary>
    public static class SimClickHelper
    {
        public static void Click(Toggle toggle)
        {
            if (toggle.isOn)
                toggle.onValueChanged.Invoke(true);
            else
                toggle.isOn = true;
        }
    }
}

/*
 * Exposes the base Rate control's UpdateItems through a public method.
 */
using HandyControl.Controls;

namespace ELLEDEX.MapLibrary.Other.Customize
{
    public class CustomRate : Rate
    {
        public void Update()
        {
            UpdateItems();
        }
    }
}

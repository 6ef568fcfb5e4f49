using PelroVik.Mango.Controls.Resources;

namespace PelroVik.Mango.Controls
{
    /// <summary>
    /// Interface to access the resources within the Controls library, it relies on the fact
    /// that binding works correctly within resources.  Control consumers can use 
    /// ``xmlns:localres="clr-namespace:PelroVik.Mango.Controls;assembly=PelroVik.Mango.Controls"``
    /// combined with ``localres:LocalizedTexts.Current.MyTextHere`` to get localized strings.
    /// </summary>
    public class LocalizedTexts
    {
        /// <summary>
        /// One ControlsResources instance is shared by every LocalizedTexts object, so all bindings
        /// through Current read the same resource set.
        /// </summary>
        private static ControlsResources _controlsResources = new ControlsResources();

        public LocalizedTexts()
        {           
        }

        /// <summary>
        /// Instance property rather than static so XAML bindings can reach it through a
        /// LocalizedTexts resource object.
        /// </summary>
        public ControlsResources Current
        {
            get
            {
                return _controlsResources;
            }
        }

    }

}

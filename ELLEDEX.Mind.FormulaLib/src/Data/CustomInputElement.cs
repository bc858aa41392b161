using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Security.Permissions;
using System.Windows.Media.Media3D;

namespace ELLEDEX.Mind.FormulaLib.Data
{
    public class CustomInputElement
    {
        /// <summary>
        /// 根据Visual返回对应控件的窗口句柄
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public static HwndSource GetHwndSource(Visual scope)
        {
            // Returns null when the visual is not connected to a presentation source, or when it
            // is hosted by something other than an HwndSource.
            PresentationSource presentationSource = PresentationSource.FromVisual(scope);
            return presentationSource as HwndSource;
        }

        private static PresentationSource FindSource(DependencyObject o, bool enable2DTo3DTransition)
        {
            DependencyObject visualRoot = GetRootVisual(o, enable2DTo3DTransition);
            // The root visual is computed but not used; this always returns null.
            return null;
        }

        private static PresentationSource CriticalGetPresentationSourceFromElement(DependencyObject dObject, DependencyProperty dp)
        {
            PresentationSource returnValue;
            // The direct cast throws if the property holds a value of any other type; a null value
            // passes through as null.
            SecurityCriticalDataForMultipleGetAndSet<PresentationSource> sourceValue = (SecurityCriticalDataForMultipleGetAndSet<PresentationSource>)dObject.GetValue(dp);

            if ((sourceValue == null) || (sourceValue.Value == null))
            {
                returnValue = null;
            }
            else
            {
                returnValue = sourceValue.Value;
            }

            return returnValue;
        }


        /// <summary>
        /// Returns the root of the Visual tree that contains the specified Visual
        /// or null if there is no containing root.  The containing root is the last
        /// object in VisualTreeHelper.GetParent().  Note that the containing root
        /// might not be the true root, when traversing the visual tree for a non-Visual
        /// object such as ContentElement.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="enable2DTo3DTransition"></param>
        /// <returns></returns>
        public static DependencyObject GetRootVisual(DependencyObject o, bool enable2DTo3DTransition)
        {
            DependencyObject parent;
            DependencyObject rootVisual = GetContainingVisual(o);

            // Climbs parents until the top is reached. When enable2DTo3DTransition is false, it
            // stops at the last 2D Visual below a Visual3D parent.
            for (; rootVisual != null; rootVisual = parent)
            {
                parent = VisualTreeHelper.GetParent(rootVisual);
                if (parent == null)
                {
                    break;
                }
                if (!enable2DTo3DTransition && rootVisual is Visual && parent is Visual3D)
                {
                    break;
                }
            }

            return rootVisual;
        }

        public static DependencyObject GetContainingVisual(DependencyObject o)
        {
            DependencyObject containingVisual = null;

            if (o != null)
            {
                // The UIElement and UIElement3D checks come before the ContentElement branch
                // because content elements are not visuals themselves and must be resolved through
                // their logical content parent.
                if (o is UIElement)
                {
                    containingVisual = (Visual)o;
                }
                else if (o is UIElement3D)
                {
                    containingVisual = (Visual3D)o;
                }
                else if (o is ContentElement)
                {
                    // ContentElements (FlowDocument, Glyph) are not necessarily
                    // contained by a visual, so we look up the Content Element tree
                    // for the Containing Visual.
                    DependencyObject parent = ContentOperations.GetParent((ContentElement)o);

                    if (parent != null)
                    {
                        containingVisual = GetContainingVisual(parent);
                    }
                }
                else
                {
                    // this is only true for derived DependencyObject,
                    // in which case the user has called a ContainingVisual
                    // API from a custom DO, which if a Visual or Visual3D subtree
                    // should have overridden this method too, in which case
                    // we wouldn't be here.
                    containingVisual = o as Visual;

                    if (containingVisual == null)
                    {
                        containingVisual = o as Visual3D;
                    }
                }
            }

            return containingVisual;
        }
    }



    public class SecurityCriticalDataForMultipleGetAndSet<T>
    {
        private T _value;

        public SecurityCriticalDataForMultipleGetAndSet(T value)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}

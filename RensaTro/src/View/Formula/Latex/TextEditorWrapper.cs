/*
 * Looks up WPF's internal editor type, its non-public properties and its static registration
 * method once, through reflection, and keeps them in static fields. CreateFor reads the
 * TextBlock's hidden text container, builds an editor over it with undo off through the internal
 * constructor, and then sets that editor read-only and gives it the container's text view.
 * RegisterCommandHandlers works per control type rather than per instance, and forwards its
 * arguments unchanged.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Formula.Latex
{
    /// <summary>
    /// Reaches WPF's internal TextEditor, the one TextBox uses, so that a TextBlock gets mouse
    /// selection and copy. The editor is attached read-only to the TextBlock's own text container.
    /// </summary>
    public class TextEditorWrapper
    {
        /// <summary>
        /// Type.GetType gives null when the name does not resolve; the initializers below then
        /// throw, so any use of this class fails.
        /// </summary>
        private static readonly Type TextEditorType = Type.GetType("System.Windows.Documents.TextEditor, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
        private static readonly PropertyInfo IsReadOnlyProp = TextEditorType.GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly PropertyInfo TextViewProp = TextEditorType.GetProperty("TextView", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Picks the static, non-public overload by its exact parameter list: Type, bool, bool,
        /// bool.
        /// </summary>
        private static readonly MethodInfo RegisterMethod = TextEditorType.GetMethod("RegisterCommandHandlers",
            BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(Type), typeof(bool), typeof(bool), typeof(bool) }, null);

        private static readonly Type TextContainerType = Type.GetType("System.Windows.Documents.ITextContainer, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
        private static readonly PropertyInfo TextContainerTextViewProp = TextContainerType.GetProperty("TextView");
        /// <summary>
        /// TextContainer is a non-public instance property of TextBlock.
        /// </summary>
        private static readonly PropertyInfo TextContainerProp = typeof(TextBlock).GetProperty("TextContainer", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Held as object because its type is internal and can't be named here.
        /// </summary>
        private readonly object _editor;

        public static void RegisterCommandHandlers(Type controlType, bool acceptsRichContent, bool readOnly, bool registerEventListeners)
        {
            // The target is null because the method is static.
            RegisterMethod.Invoke(null, new object[] { controlType, acceptsRichContent, readOnly, registerEventListeners });
        }

        public static TextEditorWrapper CreateFor(TextBlock textBlock)
        {
            var textContainer = TextContainerProp.GetValue(textBlock);
            var wrapper = new TextEditorWrapper(textContainer, textBlock, false);
            // Made read-only after construction, through the non-public property.
            IsReadOnlyProp.SetValue(wrapper._editor, true);
            TextViewProp.SetValue(wrapper._editor, TextContainerTextViewProp.GetValue(textContainer));
            return wrapper;
        }

        private TextEditorWrapper(object textContainer, FrameworkElement uiScope, bool isUndoEnabled)
        {
            // The binding flags reach the non-public constructor. The arguments must be in the
            // order container, scope element, undo flag.
            _editor = Activator.CreateInstance(TextEditorType, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance,
                null, new[] { textContainer, uiScope, isUndoEnabled }, null);
        }
    }
}

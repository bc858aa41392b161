using ELLEDEX.Mind.FormulaLib.Commons;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ELLEDEX.Mind.FormulaLib.Controls
{
    /// <summary>
    /// Base for canvases that receive IME callbacks from WpfKeyboardHandler. The five abstract
    /// members are required. The other hooks default to doing nothing, so subclasses override only
    /// what they support.
    /// </summary>
    public abstract class IKeyboardOwner : Canvas
    {
        public abstract void OnIMEStartComposition();
        /// <summary>
        /// Receives committed text, the in-progress composition string, or "" when the IME returns
        /// neither.
        /// </summary>
        public abstract void OnIMEComposition(string text);
        public abstract void OnIMEEndComposition();
        /// <summary>
        /// Only the first rect is used, as the point where the IME candidate and composition
        /// windows are placed. An empty list leaves them where they are.
        /// </summary>
        public abstract void UpdateCompositionBounds(List<Rect> bounds);
        /// <summary>
        /// Called on key down while the IME candidate list is non-empty.
        /// </summary>
        public abstract void OnIMEInput();

        /// <summary>
        /// 隐藏智能提示开关
        /// </summary>
        public virtual void HideToggleTip() { }

        /// <summary>
        /// 插入连接
        /// </summary>
        public virtual void LinkInsert() { }

        /// <summary>
        /// 编辑连接事件
        /// </summary>
        public virtual void LinkEditEvent() { }
        /// <summary>
        /// 跳转至连接的结点
        /// </summary>
        /// <param name="linkid"></param>
        public virtual void GotoLinkNode(string linkid) { }

        /// <summary>
        /// 显示警告
        /// </summary>
        /// <param name="title"></param>
        /// <param name="info"></param>
        public virtual void ShowWarn(string title, string info) { }

        /// <summary>
        /// 显示设置面板
        /// </summary>
        /// <param name="isTable"></param>
        public virtual void ShowTabelSetting(Boolean isTable) { }

        /// <summary>
        /// 显示自定义属性弹框
        /// </summary>
        /// <param name="caretLocation"></param>
        /// <param name="caretSize"></param>
        /// <param name="customAttribute"></param>
        /// <param name="attributeChanged"></param>
        public virtual void ShowCustomAttributePop(Point caretLocation, System.Windows.Size caretSize,
            CustomAttribute customAttribute, CustomAttribute.AttributeChangedEventHandler attributeChanged)
        {

        }

        /// <summary>
        /// 关闭自定义属性弹框
        /// </summary>
        public virtual void CloseCustomAttributePop()
        {

        }
        public virtual void CreateNode() { }
    }
}

using Microsoft.Practices.Prism.Events;
using RensaTro.View.TopMenu;

namespace ELLEDEX.Business.Model.Events
{
    /// <summary>
    /// 工具栏的复制、粘贴、删除，交给顶部菜单的编辑事件处理
    /// </summary>
    public class CopyPasterDelEventParam : CompositePresentationEvent<TopMenuBar.EditMenuType>
    {
    }
}

namespace ELLEDEX.Mind.Editor { class __T {} }
namespace ELLEDEX.Mind.Editor.Commons { class __T {} }
namespace ELLEDEX.Mind.Editor.Commons.Utils { class __T {} }
namespace ELLEDEX.Mind.Editor.Commons.HC { class __T {} }
namespace ELLEDEX.Mind.Editor.Commons.MessageCommands { class __T {} }
namespace ELLEDEX.Mind.Editor.Bracket { class __T {} }

// Namespaces that files import but that hold nothing the game uses.
namespace Stores { }
namespace Persistance.Entities { }
namespace CustomExtensions { }
namespace TypesExtensions { }
namespace Constants { }
namespace QZMath.Number { }
namespace Common.Security { }
namespace QzSharedClasses { }
namespace Fight { }
namespace UserData { }
namespace UIContexts { }
namespace Galdatro.UI.Button { }
namespace Dispatchers.Types { }
namespace Dispatchers.Constants { }
namespace Controllers { }

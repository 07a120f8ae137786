// Stand-ins for outside libraries that the code only names in using directives.
namespace Solib { }
namespace CCWin { }
namespace zlib { }
namespace Soft_Skin { }
namespace NewBase { }
namespace SoftUtil { }
namespace WindowsFormsApp1 { }
namespace AutoUpdater { }

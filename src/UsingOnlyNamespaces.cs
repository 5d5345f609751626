// Namespaces that the scripts name only in using directives: nothing in them is used, so they are declared
// here without members.
namespace ENDGames.Async { }
namespace ENDGames.Common { }
namespace ENDGames.GUI { }
namespace ENDGames.UI { }
namespace ENDGames.Utils { }
namespace EndGames.DataStructures { }
namespace EndGames.UI { }
namespace QuavaVo.SPLite { }
namespace QuavaVo.UI { }
namespace GameEndGame.AccountSystem { }
namespace API.Utility.WebImage { }
namespace ObjectModel { }
namespace VectorExtension { }
namespace UnityExtension { }

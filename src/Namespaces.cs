// Namespaces that files import but that hold no types of their own.
namespace Grammarian.Screens { }
namespace Grammarian.PlayerSave { }
namespace Grammarian.IO { }
namespace Grammarian.DeskObject { }
namespace Grammarian.Data { }

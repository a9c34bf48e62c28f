// Namespaces that pages import but take nothing from.
namespace com.midarex.elvavan.DataOperation { }
namespace midarex.DataAccessLayer { }
namespace renrato.Components.OM { }
namespace renrato.Components.PM { }
namespace renrato.Components.AS { }

// Part of the stand-in for the Android host: namespaces that the program imports but takes no type from.
namespace Android.Appwidget { internal class NamespaceMarker { } }
namespace Android.Database { internal class NamespaceMarker { } }
namespace Android.Database.Sqlite { internal class NamespaceMarker { } }
namespace Android.Net.Wifi { internal class NamespaceMarker { } }
namespace Android.Print { internal class NamespaceMarker { } }
namespace Android.Provider { internal class NamespaceMarker { } }
namespace Android.Speech { internal class NamespaceMarker { } }
namespace Android.Text.Method { internal class NamespaceMarker { } }
namespace Android.Text.Style { internal class NamespaceMarker { } }
namespace Android.Webkit { internal class NamespaceMarker { } }
namespace Java.Interop { internal class NamespaceMarker { } }
namespace Java.Net { internal class NamespaceMarker { } }
namespace Java.Text { internal class NamespaceMarker { } }
namespace Java.Util.Concurrent { internal class NamespaceMarker { } }
